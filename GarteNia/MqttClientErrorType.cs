/*
 * Names the error kinds: none, failed subscription, missing storage, or no available storage.
 */
namespace GarteNia
{
    public enum MqttClientErrorType
    {
        None,
        SubscriptionFailed,
        NoStorage,
        NoAvailableStorage
    }
}
