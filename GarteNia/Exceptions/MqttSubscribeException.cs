/*
 * A subscription error prefixed with the topic, plus the type's short name in brackets when a type
 * is given, then a newline and the message.
 */
namespace GarteNia.Exceptions
{
    public class MqttSubscribeException : MqttException
    {
        public MqttSubscribeException(string topic, Type type, string message)
            : base($"{topic} [{type.Name}]:\n{message}")
        {
        }

        public MqttSubscribeException(string topic, string message)
            : base($"{topic} :\n{message}")
        {
        }
    }
}
