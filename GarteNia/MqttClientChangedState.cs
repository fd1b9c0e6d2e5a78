/*
 * The handler signature for storage state changes, with the new MqttClientStorageState in its
 * args.
 */
namespace GarteNia
{
    public delegate void MqttClientChangedState(object sender, MqttClientChangedStateArgs args);
}
