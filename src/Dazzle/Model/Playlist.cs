using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Dazzle.Model
{
    /// <summary>
    /// Helpers for the playlists (named groups) a subscribed resource belongs to.
    /// </summary>
    public static class Playlist
    {
        /// <summary>
        /// A resource belongs to one playlist at most; debug builds report a list with more.
        /// </summary>
        public static void AssertOnlyOnePlaylist(IEnumerable<string> playlists)
        {
            Debug.Assert(playlists.Count() <= 1, "A resource may belong to one playlist only: " + string.Join(", ", playlists));
        }

        /// <summary>
        /// Compares two lists as sets: order and repeats don't matter.
        /// </summary>
        public static bool EqualsUnordered(IEnumerable<string> first, IEnumerable<string> second)
        {
            return new HashSet<string>(first).SetEquals(second);
        }
    }
}
