using System;

namespace Dazzle.BaseClassLibrary
{
    public static class UriEx
    {
        /// <summary>
        /// Appends a path segment, keeping the query and fragment after it; a part starting with
        /// "?" is appended to the query instead. "http://h/a?x=1" with "32" gives
        /// "http://h/a/32?x=1", and with "?y=2" gives "http://h/a?x=1&amp;y=2".
        /// </summary>
        public static Uri AddPath(Uri uri, string path)
        {
            if (path.StartsWith("?", StringComparison.Ordinal))
            {
                string query = string.IsNullOrEmpty(uri.Query) ? path : uri.Query + "&" + path.Substring(1);
                return new Uri(uri.GetLeftPart(UriPartial.Path) + query + uri.Fragment);
            }
            return new Uri(uri.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/" + path.TrimStart('/') + uri.Query + uri.Fragment);
        }
    }
}
