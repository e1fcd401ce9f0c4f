using System.Collections.Generic;
using System.Linq;
using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Decides, from the local state, the store's state and the last state both agreed on, which
    /// side changed.
    /// </summary>
    public static class SyncLogic
    {
        /// <summary>
        /// The store's subscription is removed only when the user had it, both sides agreed on it,
        /// and it is now gone locally; a new store subscription is left alone.
        /// </summary>
        public static SyncAction ResolveRequiredSync(SubscriptionState local, ServerSubscriptionState server, SubscriptionState lastKnown)
        {
            if (server.IsSubscribed() && lastKnown.IsLogicallySubscribed() && !local.IsLogicallySubscribed())
            {
                return SyncAction.RemoveFromServer;
            }
            return SyncAction.None;
        }

        /// <summary>
        /// Three-way: when the local playlists still equal the last agreed ones only the store can
        /// have changed them, so its playlists win; otherwise the local change wins.
        /// </summary>
        public static IEnumerable<string> ResolvePlaylists(IEnumerable<string> local, IEnumerable<string> server, IEnumerable<string> lastKnown)
        {
            return Playlist.EqualsUnordered(local, lastKnown) ? server : local;
        }

        /// <summary>
        /// Without history the store's playlists are taken; the local ones only when the store
        /// has none.
        /// </summary>
        public static IEnumerable<string> ResolvePlaylists(IEnumerable<string> local, IEnumerable<string> server)
        {
            return server.Any() ? server : local;
        }
    }
}
