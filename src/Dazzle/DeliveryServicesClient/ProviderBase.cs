using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// What every kind of store account has: its settings, its resources and its sessions. A
    /// derived class keeps the settings (most of them in the account's registry key) and talks to
    /// its store.
    /// </summary>
    public abstract class ProviderBase : IProvider
    {
        private const string LastActiveTimeValueName = "LastActiveTime";

        /// <summary>
        /// The host's state shared by all providers.
        /// </summary>
        protected readonly IGlobalState State;

        /// <summary>
        /// The trace category of the derived provider.
        /// </summary>
        protected readonly TraceCategory Trace;

        /// <summary>
        /// The full name of the account's registry key; the key itself may be closed after
        /// construction.
        /// </summary>
        private readonly string keyName;

        protected ProviderBase(IGlobalState state, IRegistryKey key, TraceCategory trace)
        {
            State = state;
            Trace = trace;
            keyName = key.Name;
        }

        #region Settings

        public abstract string ID { get; }
        public abstract IProviderFactory Factory { get; }
        public abstract string FriendlyName { get; set; }
        public abstract string Description { get; set; }
        public abstract string StoreName { get; set; }
        public abstract string NameEnforcedByAdmin { get; set; }
        public abstract string ConfigURL { get; set; }
        public abstract string GatewayURL { get; set; }
        public abstract string SourceAddress { get; set; }
        public abstract bool IsDiscoveredByEmail { get; set; }
        public abstract string ServiceRecordId { get; set; }
        public abstract string UserName { get; set; }
        public abstract string StoreGuid { get; set; }
        public abstract string UserGuid { get; set; }
        public abstract string UserOid { get; set; }
        public abstract string UserSID { get; set; }
        public abstract bool EnabledByAdmin { get; set; }
        public abstract bool? EnabledUserOverride { get; set; }
        public abstract string ConfiguredByAdministator { get; set; }
        public abstract bool UserEnabledDesktopShortcuts { get; set; }
        public abstract StoreConfigurationStatus StoreConfigurationStatus { get; set; }

        public abstract void SetPublicGACSSettingsEndpoint(string url);
        public abstract string GetPublicGACSSettingsEndpoint();
        public abstract void SetPrivateGACSSettingsEndpoint(string url);
        public abstract string GetPrivateGACSSettingsEndpoint();
        public abstract string GetStoreAdditionAllowType();
        public abstract void SetStoreAdditionAllowType(string storeAdditionAllowType);
        public abstract bool GetDisabledByGACS();
        public abstract void SetDisabledByGACS(bool value);

        public abstract void SetLeasableAppsCount(string leasableAppsCount);
        public abstract void SetLeasableDesktopsCount(string leasableDesktopsCount);
        public abstract void SetClSyncFailuresCount(string clSyncFailuresCount);
        public abstract void SetClSyncLastSuccessTime(string clSyncLastSuccessTime);
        public abstract string GetClSyncLastSuccessTime();
        public abstract string GetCLSyncLastExceptionCode();
        public abstract void SetCLSyncLastExceptionCode(string clSyncLastExceptionCode);

        public abstract bool? IsCloudAccount();
        public abstract bool isPrimaryStore();

        public Uri GetStoreURL()
        {
            return new Uri(ConfigURL);
        }

        /// <summary>
        /// Reads the account's registry key value of that name.
        /// </summary>
        public virtual string GetProperty(string propertyName)
        {
            return LiveRegistry.Static.GetValue(keyName, propertyName)?.ToString();
        }

        /// <summary>
        /// Writes the value GetProperty reads under that name.
        /// </summary>
        protected virtual void SetProperty(string propertyName, string value)
        {
            LiveRegistry.Static.SetValue(keyName, propertyName, value);
        }

        /// <summary>
        /// Kept in the account's registry key, so a logoff that fell due while the host was not
        /// running is seen at the next start.
        /// </summary>
        public DateTime LastActiveTime
        {
            get
            {
                return DateTime.TryParse(GetProperty(LastActiveTimeValueName), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime time)
                    ? time
                    : DateTime.MaxValue;
            }
            set
            {
                SetProperty(LastActiveTimeValueName, value.ToString("o", CultureInfo.InvariantCulture));
            }
        }

        #endregion

        /// <summary>
        /// Removes the sign-in this account holds; keepUsername keeps the user's name.
        /// </summary>
        public abstract void FlushCredentials(bool keepUsername);

        /// <summary>
        /// Takes over what only this instance holds into newVersion, a fresh load of the same
        /// account, and returns the provider to keep.
        /// </summary>
        public abstract IProvider MergeChanges(IProvider newVersion);

        #region Resources

        /// <summary>
        /// The store's resources as it lists them now; throws the CommsError of a failed request.
        /// </summary>
        protected abstract IList<IResource> GetResources(bool allowCredUi);

        /// <summary>
        /// Brings local in step with the store: a resource already there takes the store's values
        /// and keeps this machine's (its subscription state among them), a new one is added, one
        /// the store no longer lists is removed. actionOnNetwork runs before the store is asked.
        /// Failures throw the CommsError of the request, leaving local as it was.
        /// </summary>
        public virtual bool RefreshResources(IList<IResource> local, RefreshMode networkMode, bool allowCredUi, Action actionOnNetwork, UserIntent intent)
        {
            actionOnNetwork?.Invoke();
            IList<IResource> server = GetResources(allowCredUi);

            foreach (IResource gone in local.Where(r => server.All(s => s.RID != r.RID)).ToList())
            {
                local.Remove(gone);
            }
            foreach (IResource resource in server)
            {
                IResource known = local.FirstOrDefault(r => r.RID == resource.RID);
                if (known is IDeliveryServicesResource dsResource && resource is IDeliveryServicesResource serverVersion)
                {
                    dsResource.MergeFromServerVersion(serverVersion);
                }
                else if (known == null)
                {
                    local.Add(resource);
                }
            }
            return true;
        }

        #endregion

        #region Sessions

        /// <summary>
        /// Asks the user whether to reconnect their sessions.
        /// </summary>
        public abstract void ShowReconnectionPrompt(int sessionCount, Window owner = null);

        /// <summary>
        /// Lists the user's sessions on the store and launches them through the callbacks given.
        /// </summary>
        public abstract ReconnectStatus ReconnectUserSessions(bool allowCredUi, string internalAppToLookFor, Window owner = null, Func<string, string, string, string, bool?, uint> Show = null, Action<uint, string, uint, string, bool> UpdateLaunchBox = null, Action<string, string, string, string, string, string> NotifylaunchError = null, Action<string, string, string> SetLaunchErrorCode = null, Action<string, string> AddBreadCrumb = null, bool isBackgroundSilentLaunch = false, bool isExplicitRefresh = false, SessionLaunchEvent sessionLaunchEvent = null, SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties = null);

        /// <summary>
        /// Powers off the machine of a desktop through its power-off URL; returns the store's error
        /// id, empty on success.
        /// </summary>
        public abstract string PerformMachinePowerOff(Uri machinePowerOffUrl);

        #endregion
    }
}
