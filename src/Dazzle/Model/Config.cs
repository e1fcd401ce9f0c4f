using System;
using System.IO;

namespace Dazzle.Model
{
    /// <summary>
    /// Process-wide settings of the library. The host sets them before it creates any provider;
    /// each starts at the value a fresh install would have.
    /// </summary>
    public static class Config
    {
        #region Supportability log prefixes

        public const string SupportabilityPrefix = "[Supportability]";
        public const string SupportabilityLaunch = "[Launch]";
        public const string SupportabilityAuthentication = "[Authentication]";

        #endregion

        #region Provider property names

        /// <summary>
        /// Names passed to IProvider.GetProperty.
        /// </summary>
        public const string propertyInactivityTimeoutInMinutes = "InactivityTimeoutInMinutes";
        public const string propertyCustomerId = "CustomerId";
        public const string propertyStoreGuid = "StoreGuid";

        #endregion

        /// <summary>
        /// Header sent with every store request when not running on a server OS, telling the store
        /// that app protection is available.
        /// </summary>
        public const string AppProtectionHeader = "X-Obrotro-AppProtection";

        /// <summary>
        /// Cloud accounts go through the AuthmanLite web service only when this is set.
        /// </summary>
        public static bool AuthmanLiteSupported { get; set; }

        /// <summary>
        /// When set, every account goes through the AuthmanLite web service.
        /// </summary>
        public static bool IsUnifiedAuthenticationEnabled { get; set; }

        /// <summary>
        /// When set, no credential prompt is shown even where the caller allows one.
        /// </summary>
        public static bool DisableInteractiveLogon { get; set; }

        /// <summary>
        /// When set, reconnecting takes active sessions as well as disconnected ones.
        /// </summary>
        public static bool WorkspaceControlReconnectAll { get; set; }

        /// <summary>
        /// Asks the store to launch desktops in the desktop viewer.
        /// </summary>
        public static bool UseDesktopViewer { get; set; }

        /// <summary>
        /// Set when the host has registered with the receiver, which knows the primary store.
        /// </summary>
        public static bool RegisteredWithReceiver { get; set; }

        /// <summary>
        /// Which store URLs the user may add.
        /// </summary>
        public static AllowAddStore AllowAddStore { get; set; } = AllowAddStore.Always;

        public static PwaSupportCapability PwaSupport { get; set; } = PwaSupportCapability.None;

        /// <summary>
        /// Folder of the files the web store pages load, such as images saved from AJAX responses.
        /// </summary>
        public static string WebStoreDirectory { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dazzle", "WebStore");

        /// <summary>
        /// Folder of the per-store data files, such as subscription backups.
        /// </summary>
        public static string AnthemStoreDirectory { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dazzle", "Store");
    }
}
