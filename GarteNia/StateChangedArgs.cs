/*
 * Event data holding the single read-only publisher/subscriber client state given to StateChanged
 * handlers.
 */
using PrirerenStd.PublisherSubscriber;

namespace GarteNia
{
    public class StateChangedArgs
    {
        public StateChangedArgs(PublisherSubscriberClientState state)
        {
            State = state;
        }

        public PublisherSubscriberClientState State { get; }
    }
}
