namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Various CWA events.
    /// </summary>
    public enum CwaEventType
    {
        /// <summary>
        /// User log on.
        /// </summary>
        Login,

        /// <summary>
        /// User log off.
        /// </summary>
        Logout,

        /// <summary>
        /// Exit the app.
        /// </summary>
        Exit,

        /// <summary>
        /// Store removed by user on GUI.
        /// </summary>
        StoreRemoved,

        /// <summary>
        /// Installer event: Reset or Uninstall
        /// </summary>
        ResetOrUninstall
        
    }

   
}
