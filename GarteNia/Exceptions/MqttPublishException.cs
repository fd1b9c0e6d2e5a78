/*
 * A publish error whose message starts with the topic, a colon and a newline.
 */
namespace GarteNia.Exceptions
{
	public class MqttPublishException : MqttException
	{
        public MqttPublishException(string topic, string message)
            : base($"{topic}:\n{message}")
        {
        }
    }
}
