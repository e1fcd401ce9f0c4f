using System.Collections.Generic;

namespace Dazzle.Model
{
    /// <summary>
    /// Named lists of values sent with a subscription and returned by the store.
    /// </summary>
    public interface ISubscriptionData
    {
        /// <summary>
        /// Each property key with its values; the values may be null.
        /// </summary>
        IEnumerable<KeyValuePair<string, IEnumerable<string>>> Items { get; }
    }
}
