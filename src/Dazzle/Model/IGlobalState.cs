using ToastNotificationController;

namespace Dazzle.Model
{
    /// <summary>
    /// What the host shares with every provider it creates or loads.
    /// </summary>
    public interface IGlobalState
    {
        /// <summary>
        /// Shows and clears the host's inactivity logoff toasts; InactivityTimer calls it, so an account with an inactivity timeout needs one.
        /// </summary>
        IInactivityToastHandler InactivityToastHandler { get; }
    }
}
