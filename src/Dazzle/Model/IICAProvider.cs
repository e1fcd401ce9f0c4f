namespace Dazzle.Model
{
    /// <summary>
    /// A provider that launches resources through ICA files.
    /// </summary>
    public interface IICAProvider
    {
        /// <summary>
        /// The ICA file for a launch. A non-empty retryUrl (from an earlier RetryException) is
        /// requested instead of launchUrl; url returns the one requested.
        /// </summary>
        string GetICAFile(string launchUrl, string retryUrl, bool allowCredUi, out string url, bool isRequestForPreLaunch, string transactionId);

        /// <summary>
        /// Launch parameters (a JSON array) sent with the following launches; "" clears them.
        /// </summary>
        bool SetLaunchParam(string strJasonLaunchParam);
    }
}
