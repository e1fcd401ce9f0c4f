using System.Collections.Generic;
using System.Linq;

namespace Dazzle.Model
{
    /// <summary>
    /// Subscription properties kept in the order their keys were first set.
    /// </summary>
    public class SubscriptionData : ISubscriptionData
    {
        private readonly List<KeyValuePair<string, IEnumerable<string>>> items = new List<KeyValuePair<string, IEnumerable<string>>>();

        public IEnumerable<KeyValuePair<string, IEnumerable<string>>> Items
        {
            get { return items; }
        }

        /// <summary>
        /// Sets the values of a key, replacing any it had; the values are copied.
        /// </summary>
        public void SetList(string key, IEnumerable<string> values)
        {
            var item = new KeyValuePair<string, IEnumerable<string>>(key, values?.ToList());
            var index = items.FindIndex(i => i.Key == key);
            if (index < 0)
            {
                items.Add(item);
            }
            else
            {
                items[index] = item;
            }
        }

        public override string ToString()
        {
            return string.Join("; ", items.Select(i => i.Key + "=" + (i.Value == null ? "<null>" : string.Join(", ", i.Value))));
        }
    }
}
