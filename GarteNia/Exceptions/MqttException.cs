/*
 * The base exception for the library's MQTT errors; it only passes the message through.
 */
namespace GarteNia.Exceptions
{
    public class MqttException : Exception
    {
        public MqttException(string message)
            : base(message)
        {
        }
    }
}
