/*
 * An async event signature whose argument carries the publisher/subscriber client state being
 * reported to handlers.
 */
using System.Threading.Tasks;
using PrirerenStd.PublisherSubscriber;

namespace ObroDor
{
    public delegate Task StateChanged(object sender, StateChangedArgs args);

    public class StateChangedArgs(PublisherSubscriberClientState state)
    {
        public PublisherSubscriberClientState State { get; } = state;
    }
}
