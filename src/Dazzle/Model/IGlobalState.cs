using ToastNotificationController;

namespace Dazzle.Model
{
    /// <summary>
    /// What the host shares with every provider it creates or loads.
    /// </summary>
    public interface IGlobalState
    {
        /// <summary>
        /// Shows and clears the host's inactivity logoff toasts; may be null.
        /// </summary>
        IInactivityToastHandler InactivityToastHandler { get; }
    }
}
