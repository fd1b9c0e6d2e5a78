/*
 * An error for a received message, prefixed with the given type's short name, as "Name : message".
 */
namespace GarteNia.Exceptions
{
    public class MqttMessageReceivedException : MqttException
    {
        public MqttMessageReceivedException(Type type, string message)
            : base($"{type.Name} : {message}")
        {
        }
    }
}
