/*
 * Event data holding the single read-only storage state given to MqttClientChangedState handlers.
 */
namespace GarteNia
{
    public class MqttClientChangedStateArgs
    {
        public MqttClientChangedStateArgs(MqttClientStorageState state)
        {
            State = state;
        }

        public MqttClientStorageState State { get; }
    }
}
