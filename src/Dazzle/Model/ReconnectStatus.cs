namespace Dazzle.Model
{
    /// <summary>
    /// The outcome of reconnecting the user's sessions.
    /// </summary>
    public enum ReconnectStatus
    {
        /// <summary>
        /// The store listed no session to reconnect.
        /// </summary>
        NoSessions,

        /// <summary>
        /// Every session listed was launched.
        /// </summary>
        Reconnected,

        /// <summary>
        /// The sessions could not be listed, or at least one could not be launched.
        /// </summary>
        Failed,
    }
}
