/*
 * The handler signature for client state changes, with a PublisherSubscriberClientState in its
 * args.
 */
namespace GarteNia
{
    public delegate void StateChanged(object sender, StateChangedArgs args);
}
