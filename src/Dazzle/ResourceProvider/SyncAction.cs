namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// What a subscription sync has to do for one resource.
    /// </summary>
    public enum SyncAction
    {
        None,
        /// <summary>
        /// The user unsubscribed on this machine, so the store's subscription goes too.
        /// </summary>
        RemoveFromServer
    }
}
