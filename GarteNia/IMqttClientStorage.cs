/*
 * Defines a managed-client message store that reports whether it is usable, raises
 * AvailableChanged when that changes, and accepts a client id.
 */
using MQTTnet.Extensions.ManagedClient;

namespace GarteNia
{
    public delegate void AvailableChanged(object sender, AvailableChangedArgs args);

    public interface IMqttClientStorage
        : IManagedMqttClientStorage
    {
        event AvailableChanged AvailableChanged;
        bool IsAvailable { get; }

        string ClientId { get; set; }
    }
}
