using System.Text.RegularExpressions;

namespace Dazzle.BaseClassLibrary.Utility
{
    public static class CookieHandler
    {
        /// <summary>
        /// A cookie set by a Set-Cookie header whose name starts with NGS: its name=value, up to
        /// the first ';' or ','.
        /// </summary>
        private static readonly Regex NgsCookie = new Regex(@"^Set-Cookie:(?:.*[,\s])?(NGS[^=;,\s]*=[^;,\r\n]*)",
            RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>
        /// Finds the NGS cookie in a block of raw response headers, one "name: value" per line;
        /// null when none sets it.
        /// </summary>
        public static string ExtractNgsCookie(string headers)
        {
            Match match = NgsCookie.Match(headers ?? string.Empty);
            return match.Success ? match.Groups[1].Value.Trim() : null;
        }
    }
}
