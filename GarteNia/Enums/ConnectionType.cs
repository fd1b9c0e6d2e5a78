/*
 * Names the three transport kinds that a MqttScope can carry.
 */
namespace GarteNia.Enums
{
    public enum ConnectionType
    {
        Tcp,
        TcpSsl,
        WebSocket
    }
}
