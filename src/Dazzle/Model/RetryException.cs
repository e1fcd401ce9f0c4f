using System;

namespace Dazzle.Model
{
    /// <summary>
    /// The store asks the caller to try the launch again later.
    /// </summary>
    public class RetryException : Exception
    {
        /// <summary>
        /// How long to wait before the next attempt.
        /// </summary>
        public TimeSpan retrySpan;

        /// <summary>
        /// The URL to request on the next attempt.
        /// </summary>
        public string retryKey;

        /// <summary>
        /// The store's reason for the delay.
        /// </summary>
        public string retryReason;
    }
}
