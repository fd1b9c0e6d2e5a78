/*
 * A connection error whose message is prefixed with the scope's server URL and port, as "host:port
 * message".
 */
namespace GarteNia.Exceptions
{
    public class MqttConnectionException : MqttException
    {
        public MqttConnectionException(MqttScope scope, string message)
            : base($"{scope.ServerUrl}:{scope.Port} {message}")
        {
        }
    }
}
