using System;
using System.Collections.Generic;
using System.Text;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Network;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.Logger;
using System.Windows;
using Shared;
using System.Timers;
using ToastNotificationController;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Represents a single XenApp or XenDesktop server network location
    /// with its associated data store(s)
    /// </summary>
    public class CustomPortalProvider : ProviderBase
    {
        /// <summary>
        /// Gets the ID for this provider. ID is a name that uniquely identifies this provider from 
        /// all other providers regardless of the user's account and domains used to authenticate with 
        /// the providers. ID is set to the key name that the provider is stored in the registry at.
        /// </summary>
        /// <value>ID for this provider.</value>
        public IProviderConfig RegistryConfig;
        /// <summary>
        /// ID and the other registry-backed members read through RegistryConfig, so they throw
        /// NullReferenceException while that field is null. The constructor assigns it.
        /// </summary>
        public override string ID { get { return RegistryConfig.ID; } }

        /// <summary>
        /// Exposes the provider settings of this provider.
        /// </summary>
        /// <value>Provider settings of this provider.</value>
        public IProviderSettings Settings { get; private set; }

        /// <summary>
        /// Exposes a factory that can generate this type of provider. Typically used
        /// when many instances of the same type of provider need to be created.
        ///
        /// This is a base class property for which each of the inheriting classes implement
        /// accessors specific to that class of IProvider objects.
        /// </summary>
        /// <value>Factory for this type of provider.</value>
        public override IProviderFactory Factory { get { return null; } }

        /// <summary>
        /// Gets/Sets a short name that represents a deployment of resources from which
        /// a user account may have access. It is initially retrieved from the server
        /// and may be overridden by the user and the administrator.
        /// </summary>
        /// <value>Friendly string that represents a unique deployment of resources.</value>
        public override string FriendlyName
        {
            get { return RegistryConfig.FriendlyName; }
            set { RegistryConfig.FriendlyName = value; }
        }

        /// <summary>
        /// Gets/Sets a longer description of a deployment that represents a unique deployment of
        /// resources.
        /// </summary>
        /// <value>Description of the deployment.</value>
        public override string Description
        {
            get { return RegistryConfig.Description; }
            set { RegistryConfig.Description = value; }
        }

        /// <summary>
        /// Gets and sets the name of this provider. This is the name that identifies a provider
        /// in the registry in places like Applications and Desktops list
        /// </summary>
        /// <value>Name of this provider</value>
        public override string StoreName
        {
            get { return RegistryConfig.StoreName; }
            set { RegistryConfig.StoreName = value; }
        }

        /// <summary>
        /// Gets and sets the name of this provider given by Admin irrespective of
        /// whether user mode is allowed or not. This is the name can be used as
        /// primary store name in ADDC usecase with a validation.
        /// </summary>
        /// <value>Name of this provider</value>
        public override string NameEnforcedByAdmin
        {
            get { return RegistryConfig.NameEnforcedByAdmin; }
            set { RegistryConfig.NameEnforcedByAdmin = value; }
        }

        /// <summary>
        /// ConfigURL, GatewayURL, IsDiscoveredByEmail and the user identity properties below live
        /// in memory only. Unlike the RegistryConfig-backed members, setting them writes nothing
        /// through.
        /// </summary>
        public override string ConfigURL { get; set; }


        /// <summary>
        /// Gets/Sets the endpoint that exposes the launch and enumerate app services.
        /// </summary>
        public override string GatewayURL { get; set; }

        public override string SourceAddress
        {
            get { return RegistryConfig.SourceAddress; }
            set { RegistryConfig.SourceAddress = value; }
        }

        public override bool IsDiscoveredByEmail { get; set; }

        public override string ServiceRecordId
        {
            get { return RegistryConfig.ServiceRecordID; }
            set { RegistryConfig.ServiceRecordID = value; }
        }

        public override string UserName { get; set; }

        public override string StoreGuid { get; set; }

        public override string UserGuid { get; set; }

        public override string UserOid { get; set; }

        public override string UserSID { get; set; }

        /// <summary>
        /// Gets/Sets the flag denoting if this provider is enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // A user override wins over the admin value whether it is true or false. Only null
                // falls back to EnabledByAdmin.
                return (EnabledUserOverride ?? EnabledByAdmin);
            }
        }

        /// <summary>
        /// Gets/Sets the flag denoting if the administrator has enabled this provider.
        /// </summary>
        public override bool EnabledByAdmin
        {
            get { return RegistryConfig.EnabledByAdmin; }
            set { RegistryConfig.EnabledByAdmin = value; }
        }

        public override void SetPublicGACSSettingsEndpoint(string url)
        {
            RegistryConfig.PublicGACSEndpoint = url;
        }

        public override String GetPublicGACSSettingsEndpoint()
        {
            return RegistryConfig.PublicGACSEndpoint;
        }

        public override void SetPrivateGACSSettingsEndpoint(string url)
        {
            RegistryConfig.PrivateGACSEndpoint = url;
        }

        public override String GetPrivateGACSSettingsEndpoint()
        {
            return RegistryConfig.PrivateGACSEndpoint;
        }

        public override String GetStoreAdditionAllowType()
        {
            return RegistryConfig.GacsStoreAdditionAllowType;
        }

        public override void SetStoreAdditionAllowType(String storeAdditionAllowType)
        {
            RegistryConfig.GacsStoreAdditionAllowType = storeAdditionAllowType;
        }

        public override Boolean GetDisabledByGACS()
        {
            return RegistryConfig.DisabledByGACS;
        }

        public override void SetDisabledByGACS(Boolean value)
        {
            RegistryConfig.DisabledByGACS = value;
        }

        public override bool? EnabledUserOverride
        {
            get { return RegistryConfig.EnabledUserOverride; }
            set { RegistryConfig.EnabledUserOverride = value; }
        }

        public override string ConfiguredByAdministator
        {
            get { return RegistryConfig.ConfiguredByAdministrator; }
            set { RegistryConfig.ConfiguredByAdministrator = value; }
        }

        /// <summary>
        /// Always reports false and discards any assigned value.
        /// </summary>
        public override bool UserEnabledDesktopShortcuts
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets/Sets the last time a call to the store to GetApplications succeeded.
        /// </summary>
        public LastRefreshStatus LastRefreshStatus { get; set; }

        public NetworkLocation NetworkLocation { get; set; }

        public bool ChangeInAuthDomainObserved
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the status with which the sore was configured.
        /// </summary>
        public override StoreConfigurationStatus StoreConfigurationStatus { get; set; }
        #region Construction

        public CustomPortalProvider(IGlobalState state, IRegistryKey key, string configUrl,IProviderConfig RegistryConfig)
            :
            base(state, key, Tracer.CustomPortal)
        {
            ConfigURL = configUrl;
            // RegistryConfig is a shared reference, so changes made through this instance and
            // through the caller's reference are seen by both.
            this.RegistryConfig = RegistryConfig;

            Settings = new ProviderSettings(null);

        }

        #endregion

        public bool DisconnectAllUserSessions()
        {
            return false;
        }

        /// <summary>
        /// Disconnect user sessions for the specified user
        /// </summary>
        /// <param name="username">Username of the user</param>
        /// <param name="domain">Domain of the user. Note that this should be available if that is the normal windows domain
        /// of the machine but blank can work well for AAD users</param>
        public bool DisconnectUserSessions(string username, string domain = "")
        {
            return false;
        }

        /// <summary>
        /// remove all authentication credentials for this store from memory and disk cache
        /// </summary>
        /// <param name="keepUsername"><c>true</c> to keep the registed username</param>
        public override void FlushCredentials(bool keepUsername)
        {
        }

        /// <summary>
        /// This provider never reports a cloud account. An InactivityTimer built over it therefore
        /// never treats the timeout as configured and never arms.
        /// </summary>
        public override bool? IsCloudAccount()
        {
            return false;
        }

        public override IProvider MergeChanges(IProvider newVersion)
        {
            // The swap happens only when this instance has loaded settings and the new one has
            // not. The returned provider then keeps the loaded settings and this instance takes
            // the unloaded ones. newVersion is returned in every case.
            if (Settings.IsLoaded && newVersion is CustomPortalProvider && !((CustomPortalProvider) newVersion).Settings.IsLoaded)
            {
                var p = newVersion as CustomPortalProvider;
                var settings = p.Settings;
                p.Settings = Settings;
                Settings = settings;
            }
            return newVersion;
        }

        /// <summary>
        /// Reports success without fetching anything and leaves local unchanged.
        /// </summary>
        public override bool RefreshResources(IList<IResource> local, RefreshMode networkMode, bool allowCredUi, Action actionOnNetwork, UserIntent intent)
        {
            return true;
        }
        public override void ShowReconnectionPrompt(Int32 sessionCount, Window owner = null)
        {
            //Implementing it as no-op to avoid inheritance issues.
        }
        /// <summary>
        /// Returns default(ReconnectStatus) and never invokes any of the supplied callbacks.
        /// </summary>
        public override ReconnectStatus ReconnectUserSessions(Boolean allowCredUi, String internalAppToLookFor, System.Windows.Window owner = null, Func<string, string, string, string, Boolean?, uint> Show = null, Action<uint, string, uint, string, Boolean> UpdateLaunchBox = null, Action<string, string, string, string, string, string> NotifylaunchError = null, Action<string, string, string> SetLaunchErrorCode = null, Action<string, string> AddBreadCrumb = null, bool isBackgroundSilentLaunch = false, bool isExplicitRefresh = false, SessionLaunchEvent sessionLaunchEvent = null, SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties = null)
        {
            //Implementing it as no-op to avoid inheritance issues.
            return default;
        }
        /// <summary>
        /// Returns an empty string without issuing any request to machinePowerOffUrl.
        /// </summary>
        public override string PerformMachinePowerOff(Uri machinePowerOffUrl)
        {
            return string.Empty;
        }
        /// <summary>
        /// Returns null rather than an empty list, so callers must handle null.
        /// </summary>
        protected override IList<IResource> GetResources(bool allowCredUi)
        {
            return null;
        }
        /// <summary>
        /// Fills primaryStoreID in place. Callers pass the builder's capacity as size, as
        /// isPrimaryStore does. Failures and the unregistered case are logged rather than thrown,
        /// and they leave the builder as it was.
        /// </summary>
        internal static void GetPrimaryStore(StringBuilder primaryStoreID, int size)
        {
            if (Config.RegisteredWithReceiver)
            {
                try
                {
                    AppReceiver.GetPrimaryStore(primaryStoreID, size);
                }
                catch (Exception exception)
                {
                    Tracer.Misc.Error(exception, "Error in AppReceiverShim SSP GetPrimaryStore");
                }
            }
            else
            {
                Tracer.Misc.Error("SSP not registered with Receiver");
            }
        }

        public override bool isPrimaryStore()
        {
            // A failed or skipped lookup leaves this buffer empty, and no exception reaches the
            // caller. string.Equals here is ordinal and case-sensitive.
            StringBuilder primaryStoreID = new StringBuilder(256);
            GetPrimaryStore(primaryStoreID, 256);
            return primaryStoreID.ToString().Equals(RegistryConfig.ServiceRecordID);
        }
        
        /// <summary>
        /// Counts, times and codes are stored as strings exactly as given. Nothing here parses or
        /// validates them.
        /// </summary>
        public override void SetLeasableAppsCount(string leasableAppsCount)
        {
            RegistryConfig.LeasableApps = leasableAppsCount;
        }

        public override void SetLeasableDesktopsCount(string leasableDesktopsCount)
        {
            RegistryConfig.LeasableDesktops = leasableDesktopsCount;
        }

        public override void SetClSyncFailuresCount(string clSyncFailuresCount)
        {
            RegistryConfig.ClSyncFailures = clSyncFailuresCount;
        }

        public override void SetClSyncLastSuccessTime(string clSyncLastSuccessTime)
        {
            RegistryConfig.ClSyncLastSuccess = clSyncLastSuccessTime;
        }

        public override string GetClSyncLastSuccessTime()
        {
            return RegistryConfig.ClSyncLastSuccess;
        }

        public override string GetCLSyncLastExceptionCode()
        {
            return RegistryConfig.ClSyncLastExceptionCode;
        }

        public override void SetCLSyncLastExceptionCode(string clSyncLastExceptionCode)
        {
            RegistryConfig.ClSyncLastExceptionCode = clSyncLastExceptionCode;
        }
    }
}
