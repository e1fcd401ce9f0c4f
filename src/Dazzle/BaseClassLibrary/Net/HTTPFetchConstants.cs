namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// WinHTTP error codes that a request which got no HTTP answer reports in place of a status
    /// code.
    /// </summary>
    public static class HTTPFetchConstants
    {
        public const int TimedOut = 12002;
        public const int InternalError = 12004;
        public const int InvalidUrl = 12005;
        public const int HostNameNotResolved = 12007;
        public const int CannotConnect = 12029;
        public const int ConnectionError = 12030;
        public const int HeaderNotFound = 12150;
        public const int InvalidServerResponse = 12152;
        public const int SecureFailure = 12175;

        /// <summary>
        /// The codes above, which mean the request failed below HTTP.
        /// </summary>
        public static readonly int[] CommonWinHttpErrorCodes =
        {
            TimedOut,
            InternalError,
            InvalidUrl,
            HostNameNotResolved,
            CannotConnect,
            ConnectionError,
            HeaderNotFound,
            InvalidServerResponse,
            SecureFailure,
        };
    }
}
