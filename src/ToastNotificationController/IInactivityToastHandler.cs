namespace ToastNotificationController
{
    /// <summary>
    /// The host's toasts that warn of a logoff for inactivity; the host hands it in through
    /// IGlobalState. Toasts are told apart by the store's host name and the account's name.
    /// </summary>
    public interface IInactivityToastHandler
    {
        void ShowInactivityToast(string storeHost, string storeName);

        /// <summary>
        /// Removes the toasts already shown for the store.
        /// </summary>
        void ClearInactivityToastHistory(string storeHost, string storeName);
    }
}
