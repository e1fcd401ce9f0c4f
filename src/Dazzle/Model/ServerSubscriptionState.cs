namespace Dazzle.Model
{
    /// <summary>
    /// The user's subscription to a resource as the store reports it.
    /// </summary>
    public enum ServerSubscriptionState
    {
        Unknown,
        NotSubscribed,
        Unsubscribed,
        Subscribed,
        Subscribing,
        Unsubscribing,
        NotSubscribableOnDevice,
        RequiresForcedUnsubscribe,
        /// <summary>
        /// The store needs an interactive workflow before the resource can be subscribed.
        /// </summary>
        PreparationNeeded
    }

    public static class ServerSubscriptionStateExtensions
    {
        /// <summary>
        /// Only a completed subscription counts; pending and workflow states do not.
        /// </summary>
        public static bool IsSubscribed(this ServerSubscriptionState state)
        {
            return state == ServerSubscriptionState.Subscribed;
        }
    }
}
