/*
 * Combines a primary and an optional secondary IMqttClientStorage into one store for the managed
 * MQTT client, and gives both the same client id. State is computed on each read: Primary if the
 * primary is available, else Secondary if that one is, else Error. Saves go only to the store that
 * State picks, and nothing is saved in the Error state. Loads merge the primary's messages with
 * any secondary messages whose Id is not already present. Availability events from either store
 * are relayed as ChangedState with the recomputed state, and Dispose detaches those handlers.
 */
using MQTTnet.Extensions.ManagedClient;

namespace GarteNia
{
    public class MqttClientStorage
        : IManagedMqttClientStorage, IDisposable
    {
        public IMqttClientStorage Primary { get; }
        public IMqttClientStorage? Secondary { get; }

        public MqttClientStorageState State 
        {
            get
            {
                if (Primary.IsAvailable) return MqttClientStorageState.Primary;
                if (Secondary?.IsAvailable ?? false) return MqttClientStorageState.Secondary;
                return MqttClientStorageState.Error;
            }
        }
        
        public event MqttClientChangedState? ChangedState;

        internal IList<ManagedMqttApplicationMessage> LastRestored { get; private set; } = new List<ManagedMqttApplicationMessage>();

        public MqttClientStorage(string clientId, IMqttClientStorage primary, IMqttClientStorage? secondary= null)
        {
            Primary = primary;
            Primary.ClientId = clientId;
            Primary.AvailableChanged += OnAvailableChanged;
            
            Secondary = secondary;
            if (Secondary != null)
            {
                Secondary.ClientId = clientId;
                Secondary.AvailableChanged += OnAvailableChanged;
            }
        }

        private void OnAvailableChanged(object sender, AvailableChangedArgs args)
        {
            // The sender passed on is the storage that changed, not this object, while the state
            // is recomputed across both storages.
            ChangedState?.Invoke(sender, new(State));
        }

        public async Task SaveQueuedMessagesAsync(IList<ManagedMqttApplicationMessage> messages)
        {
            switch (State)
            {
                case MqttClientStorageState.Primary:
                    await Primary.SaveQueuedMessagesAsync(messages);
                    break;
                case MqttClientStorageState.Secondary:
                    await Secondary!.SaveQueuedMessagesAsync(messages);
                    break;
            }
        }
        
        public async Task<IList<ManagedMqttApplicationMessage>> LoadQueuedMessagesAsync()
        {
            var restored = new List<ManagedMqttApplicationMessage>();

            // Precondition: the primary must return a List<ManagedMqttApplicationMessage>, because
            // its result is cast to that type and then appended to.
            if (Primary.IsAvailable) restored = (List<ManagedMqttApplicationMessage>)await Primary.LoadQueuedMessagesAsync();
            if (Secondary is not null && Secondary.IsAvailable)
            {
                foreach (var message in await Secondary.LoadQueuedMessagesAsync())
                {
                    // Deduplicates by Id, so a secondary message already loaded from the primary
                    // is skipped; each check scans the whole merged list.
                    if (restored.All(v => v.Id != message.Id)) restored.Add(message);
                }
            }
            // An empty load keeps the previous LastRestored rather than replacing it with an empty
            // list.
            LastRestored = restored.Any() ? restored : LastRestored;
            return restored;
        }

        public void Dispose()
        {
            Primary.AvailableChanged -= OnAvailableChanged;
            if(Secondary != null) Secondary!.AvailableChanged -= OnAvailableChanged;
        }
    }
}
