namespace Dazzle.Model
{
    /// <summary>
    /// The user's subscription to a resource as this machine sees it. The names are stored in
    /// subscription backups, so keep them.
    /// </summary>
    public enum SubscriptionState
    {
        NotSubscribed,
        Subscribed
    }

    public static class SubscriptionStateExtensions
    {
        /// <summary>
        /// True when the user wants the resource, whatever the store has made of it so far.
        /// </summary>
        public static bool IsLogicallySubscribed(this SubscriptionState state)
        {
            return state == SubscriptionState.Subscribed;
        }
    }
}
