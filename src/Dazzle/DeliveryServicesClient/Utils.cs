using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Dazzle.BaseClassLibrary.Net;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Small helpers shared by the store clients.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The User-Agent the library sends: its name and assembly version.
        /// </summary>
        public static readonly string DefaultUserAgent = "Dazzle.DeliveryServicesClient/" + typeof(Utils).Assembly.GetName().Version;

        public static void UpdateUserAgent(IHttpWebRequest request)
        {
            request.UserAgent = DefaultUserAgent;
        }

        /// <summary>
        /// A registry key name for a store name: its letters and digits only, or "Store" when it
        /// has none. "My Work-Store 2" gives "MyWorkStore2".
        /// </summary>
        public static string StoreIdFromStoreName(string storeName)
        {
            string id = new string((storeName ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
            return id.Length > 0 ? id : "Store";
        }

        /// <summary>
        /// The first child element of element with the given tag name, or null.
        /// </summary>
        public static XmlElement GetChildByTagName(XmlElement element, string tagName)
        {
            return element[tagName];
        }

        /// <summary>
        /// The items for a trace line: "[a, b]", or "null" for no list.
        /// </summary>
        public static string DumpList<T>(IEnumerable<T> items)
        {
            return items == null ? "null" : "[" + string.Join(", ", items) + "]";
        }

        /// <summary>
        /// The file name and extension of a path.
        /// </summary>
        public static string FilenameFromPath(string path)
        {
            return Path.GetFileName(path);
        }
    }
}
