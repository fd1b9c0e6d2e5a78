/*
 * Names the three MQTT delivery guarantees, from at most once to exactly once.
 */
namespace GarteNia.Enums
{
    public enum MqttQualityOfService
    {
        AtMostOnce,
        AtLeastOnce,
        ExactlyOnce
    }
}
