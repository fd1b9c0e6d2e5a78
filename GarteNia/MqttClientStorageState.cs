/*
 * Tells which storage MqttClientStorage currently uses, or Error when neither is available.
 */
namespace GarteNia
{
    public enum MqttClientStorageState
    {
        Primary,
        Secondary,
        Error
    }
}
