/*
 * Represents one Delivery Services store account as a provider. Its setting properties read and
 * write the registry-backed IProviderConfig. Most store calls go through the shared
 * DeliveryServicesSet and then through Send, which turns a failed response or a DSAuthException
 * into a thrown CommsError. Enumeration uses a v1 resources URL directly, or else runs Discover,
 * which stores the discovery document's endpoints and the endpoint list's URLs in the config
 * before resources are listed. The last enumerated resources are kept so GetICAFile can record
 * launches, and ReconnectUserSessions reuses GetICAFile for each session. The inactivity-timer
 * methods do nothing until OnProviderInitialized has created the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.DeliveryServicesClient.Components.LaunchError;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Dazzle.ResourceProvider;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// A Delivery Services store account. Its settings live in the account's registry key
    /// (RegistryConfig); every request goes through its DeliveryServicesSet, and a failed one
    /// throws the CommsError that CommsErrorConverter maps.
    /// </summary>
    public class Provider : ProviderBase, IDeliveryServicesProvider, ISecondaryTokenStore, ISubscriptionProvider
    {
        /// <summary>
        /// Where the store's endpoint list puts the URLs the account keeps, by endpoint id.
        /// </summary>
        private static readonly Dictionary<string, Action<IProviderConfig, string>> EndpointSettings = new Dictionary<string, Action<IProviderConfig, string>>
        {
            { "ListResources", (config, url) => config.ResourcesUrl = url },
            { "ListSessions", (config, url) => config.SessionUrl = url },
            { "TokenValidation", (config, url) => config.TokenValidationUrl = url },
            { "GetCookies", (config, url) => config.GetCookiesUrl = url },
        };

        /// <summary>
        /// Holds every value the RawImageFormat enum defines, so an image request offers the store
        /// all formats the enum knows.
        /// </summary>
        private static readonly RawImageFormat[] AcceptedImageFormats = (RawImageFormat[])Enum.GetValues(typeof(RawImageFormat));

        /// <summary>
        /// Shared with the three helpers built in the constructor, so they all use the same service
        /// set.
        /// </summary>
        private readonly DeliveryServicesSet services;
        private readonly IcaProvider icaProvider;
        private readonly RadProvider radProvider;
        private readonly SessionProvider sessionProvider;
        /// <summary>
        /// Built from the same config, so the lease API works against this account's stored
        /// settings.
        /// </summary>
        private readonly LeaseApiWrapper leaseApiWrapper;

        /// <summary>
        /// The resources of the last enumeration; a launch is recorded through theirs.
        /// </summary>
        private IList<Resource> enumerated = new List<Resource>();

        /// <summary>
        /// Stays null until OnProviderInitialized runs, and again after DisposeInactivityTimer;
        /// every timer method below checks for null first.
        /// </summary>
        private InactivityTimer inactivityTimer;

        /// <summary>
        /// Of the settings in this class, only the FriendlyName setter raises this event; the other
        /// setters write the config without notifying.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public IProviderConfig RegistryConfig { get; }

        public Provider(IGlobalState state, IRegistryKey key, IProviderConfig config, DeliveryServicesSet services)
            : base(state, key, Tracer.DServices)
        {
            // Assigned before anything else, because the setting properties and the helpers read
            // the account's values through it.
            RegistryConfig = config;
            this.services = services;
            // Links the service set back to this account before the helpers are built, so the set
            // and the helpers share one account.
            services.Provider = this;

            // For an ID of abc, the prefix is "Provider abc"; the helpers use it for their log
            // lines.
            string logPrefix = "Provider " + config.ID;
            icaProvider = new IcaProvider(services, logPrefix, this);
            radProvider = new RadProvider(services, logPrefix, this);
            sessionProvider = new SessionProvider(services, logPrefix, this);
            leaseApiWrapper = new LeaseApiWrapper(services, config);
        }

        /// <summary>
        /// The URL the store's sign-in is kept for; requests go out with it as their reference.
        /// </summary>
        public string StoreBaseUri
        {
            // Returns the same value as ConfigURL, so changing ConfigURL also changes this
            // reference.
            get { return ConfigURL; }
        }

        /// <summary>
        /// Kept in memory only.
        /// </summary>
        public string SecondaryTokenForCLSync { get; set; }

        #region Settings

        /// <summary>
        /// Read-only, because the ID also names the account in log prefixes and trace blocks.
        /// </summary>
        public override string ID { get { return RegistryConfig.ID; } }

        public override IProviderFactory Factory { get { return ProviderFactory.Static; } }

        public override string FriendlyName
        {
            get { return RegistryConfig.FriendlyName; }
            set
            {
                RegistryConfig.FriendlyName = value;
                // Raised after the config is written, so a handler that reads FriendlyName sees
                // the new value.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FriendlyName)));
            }
        }

        /// <summary>
        /// From here on, each setting is a direct pass-through to the registry config: a get reads
        /// the stored value and a set writes it at once.
        /// </summary>
        public override string Description { get { return RegistryConfig.Description; } set { RegistryConfig.Description = value; } }
        public override string StoreName { get { return RegistryConfig.StoreName; } set { RegistryConfig.StoreName = value; } }
        public override string NameEnforcedByAdmin { get { return RegistryConfig.NameEnforcedByAdmin; } set { RegistryConfig.NameEnforcedByAdmin = value; } }
        public override string ConfigURL { get { return RegistryConfig.ConfigUrl; } set { RegistryConfig.ConfigUrl = value; } }
        public override string GatewayURL { get { return RegistryConfig.GatewayUrl; } set { RegistryConfig.GatewayUrl = value; } }
        public override string SourceAddress { get { return RegistryConfig.SourceAddress; } set { RegistryConfig.SourceAddress = value; } }
        public override bool IsDiscoveredByEmail { get { return RegistryConfig.IsDiscoveredByEmail; } set { RegistryConfig.IsDiscoveredByEmail = value; } }
        public override string ServiceRecordId { get { return RegistryConfig.ServiceRecordID; } set { RegistryConfig.ServiceRecordID = value; } }
        public override string UserName { get { return RegistryConfig.UserName; } set { RegistryConfig.UserName = value; } }
        public override string StoreGuid { get { return RegistryConfig.StoreGuid; } set { RegistryConfig.StoreGuid = value; } }
        public override string UserGuid { get { return RegistryConfig.UserGuid; } set { RegistryConfig.UserGuid = value; } }
        public override string UserOid { get { return RegistryConfig.UserOid; } set { RegistryConfig.UserOid = value; } }
        public override string UserSID { get { return RegistryConfig.UserSID; } set { RegistryConfig.UserSID = value; } }
        public override bool EnabledByAdmin { get { return RegistryConfig.EnabledByAdmin; } set { RegistryConfig.EnabledByAdmin = value; } }
        public override bool? EnabledUserOverride { get { return RegistryConfig.EnabledUserOverride; } set { RegistryConfig.EnabledUserOverride = value; } }
        public override string ConfiguredByAdministator { get { return RegistryConfig.ConfiguredByAdministrator; } set { RegistryConfig.ConfiguredByAdministrator = value; } }
        public override bool UserEnabledDesktopShortcuts { get { return RegistryConfig.UserEnabledDesktopShortcuts; } set { RegistryConfig.UserEnabledDesktopShortcuts = value; } }
        public override StoreConfigurationStatus StoreConfigurationStatus { get { return RegistryConfig.StoreConfigurationStatus; } set { RegistryConfig.StoreConfigurationStatus = value; } }

        /// <summary>
        /// The GACS endpoints and flags are also stored as they are given, with no checking.
        /// </summary>
        public override void SetPublicGACSSettingsEndpoint(string url) { RegistryConfig.PublicGACSEndpoint = url; }
        public override string GetPublicGACSSettingsEndpoint() { return RegistryConfig.PublicGACSEndpoint; }
        public override void SetPrivateGACSSettingsEndpoint(string url) { RegistryConfig.PrivateGACSEndpoint = url; }
        public override string GetPrivateGACSSettingsEndpoint() { return RegistryConfig.PrivateGACSEndpoint; }
        public override string GetStoreAdditionAllowType() { return RegistryConfig.GacsStoreAdditionAllowType; }
        public override void SetStoreAdditionAllowType(string storeAdditionAllowType) { RegistryConfig.GacsStoreAdditionAllowType = storeAdditionAllowType; }
        public override bool GetDisabledByGACS() { return RegistryConfig.DisabledByGACS; }
        public override void SetDisabledByGACS(bool value) { RegistryConfig.DisabledByGACS = value; }

        /// <summary>
        /// Counts and times are kept as strings, exactly as the caller formats them.
        /// </summary>
        public override void SetLeasableAppsCount(string leasableAppsCount) { RegistryConfig.LeasableApps = leasableAppsCount; }
        public override void SetLeasableDesktopsCount(string leasableDesktopsCount) { RegistryConfig.LeasableDesktops = leasableDesktopsCount; }
        public override void SetClSyncFailuresCount(string clSyncFailuresCount) { RegistryConfig.ClSyncFailures = clSyncFailuresCount; }
        public override void SetClSyncLastSuccessTime(string clSyncLastSuccessTime) { RegistryConfig.ClSyncLastSuccess = clSyncLastSuccessTime; }
        public override string GetClSyncLastSuccessTime() { return RegistryConfig.ClSyncLastSuccess; }
        public override string GetCLSyncLastExceptionCode() { return RegistryConfig.ClSyncLastExceptionCode; }
        public override void SetCLSyncLastExceptionCode(string clSyncLastExceptionCode) { RegistryConfig.ClSyncLastExceptionCode = clSyncLastExceptionCode; }

        public override bool? IsCloudAccount() { return RegistryConfig.IsCloudAccount; }
        public override bool isPrimaryStore() { return RegistryConfig.IsPrimaryStore; }

        /// <summary>
        /// Looks the value up by name in the config; any unknown name is handled by the config.
        /// </summary>
        public override string GetProperty(string propertyName)
        {
            return RegistryConfig.GetProperty(propertyName);
        }

        protected override void SetProperty(string propertyName, string value)
        {
            // Property writes go through the same config call as the public
            // UpdateRoamingAccountEndpoints below, so both paths store a value the same way.
            RegistryConfig.UpdateRoamingAccountEndpoints(propertyName, value);
        }

        public void UpdateRoamingAccountEndpoints(string prop, string value)
        {
            RegistryConfig.UpdateRoamingAccountEndpoints(prop, value);
        }

        /// <summary>
        /// DeliveryServicesSet for the store services (ITokenService, ISessionService, ...),
        /// ILeaseApiWrapper and ISessionProvider; default for any other type.
        /// </summary>
        public T GetServices<T>()
        {
            // The first of the three objects that is assignable to T wins, in the order services,
            // leaseApiWrapper, sessionProvider; for example, GetServices<object>() returns
            // services, and an unrelated T gets null or the default.
            return new object[] { services, leaseApiWrapper, sessionProvider }.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Forgets the secondary token and, unless keepUsername, the user's name.
        /// </summary>
        public override void FlushCredentials(bool keepUsername)
        {
            // The token is in memory only, so clearing it here is enough to forget it.
            SecondaryTokenForCLSync = null;
            if (!keepUsername)
            {
                // Setting UserName writes null through to the registry config, so the name is
                // dropped from the stored account too.
                UserName = null;
            }
        }

        /// <summary>
        /// newVersion takes over the secondary token and the last enumeration.
        /// </summary>
        public override IProvider MergeChanges(IProvider newVersion)
        {
            // A newVersion of any other type is returned unchanged and takes nothing over.
            if (newVersion is Provider provider)
            {
                provider.SecondaryTokenForCLSync = SecondaryTokenForCLSync;
                // Hands over the list itself, not a copy, so both objects hold the same
                // enumeration until either one enumerates again.
                provider.enumerated = enumerated;
            }
            return newVersion;
        }

        #endregion

        #region Resources

        /// <summary>
        /// A store configured with a v1 resources URL is enumerated there; any other is asked for
        /// its discovery document, then its endpoint list, then the resources.
        /// </summary>
        protected override IList<IResource> GetResources(bool allowCredUi)
        {
            // The trace block wraps discovery, the enumeration and the tagging of the resources.
            using (Trace.Block("Provider {0} GetResources", ID))
            {
                // GetStoreURL is checked first; any store that is not v1 repeats discovery on
                // every enumeration, which costs two extra requests before the resource list.
                Uri resourcesUrl = DeliveryServicesV1Handler.IsV1Request(GetStoreURL()) ? GetStoreURL() : Discover(allowCredUi);
                // FriendlyName goes with each request; Send throws when it fails, so the code
                // below only runs on success.
                var response = Send(() => services.EnumerateResources(allowCredUi, FriendlyName, resourcesUrl));

                // Materialised once, so the same objects are tagged, stored in enumerated and
                // returned.
                var resources = response.Resources.ToList();
                foreach (Resource resource in resources)
                {
                    // Each resource points back to this account and carries its store name as
                    // publisher.
                    resource.Provider = this;
                    resource.PublisherName = StoreName;
                }
                // Replaced only after a successful request, so a thrown CommsError leaves the
                // previous enumeration in place for launch recording.
                enumerated = resources;
                return resources.Cast<IResource>().ToList();
            }
        }

        public void RefreshResource(IDeliveryServicesResource resource, bool allowCredUi)
        {
            // Fetches the resource's current server version from its own URL.
            var response = Send(() => services.GetResource(allowCredUi, FriendlyName, resource.ResourceUrl));
            // Merges into the existing object in place, so callers holding that resource see the
            // update.
            resource.MergeFromServerVersion(response.Resource);
        }

        public byte[] GetImage(IDeliveryServicesResource resource, int pixelSize)
        {
            // Always sent with allowCredUi false, so fetching an image never prompts for
            // credentials, whatever the caller wants.
            return Send(() => services.GetImage(false, FriendlyName, resource.BaseImageUrl, pixelSize, AcceptedImageFormats)).RawImage.Bytes;
        }

        public byte[] GetIcon(IDeliveryServicesResource resource, bool allowCredUi)
        {
            // Returns only the icon bytes of the response.
            return Send(() => services.GetIcon(allowCredUi, FriendlyName, resource.IconUrl)).IconBytes;
        }

        /// <summary>
        /// Keeps the URLs of the discovery document and of the store's endpoint list in the
        /// account and returns the resources URL.
        /// </summary>
        private Uri Discover(bool allowCredUi)
        {
            // If this fails, Send throws before any registry write, so the stored endpoints are
            // left as they were.
            var discovery = Send(() => services.GetDiscoveryDocument(allowCredUi, FriendlyName, GetStoreURL()));
            // These values are stored before the endpoint list is requested, so they stay updated
            // even if that second request fails.
            RegistryConfig.AuthEndpointUrl = discovery.AuthEndpointUrl;
            RegistryConfig.LeasingEndpointsService = discovery.LeasingEndpointsService;
            RegistryConfig.LeasingSyncEndpointsService = discovery.LeasingSyncEndpointsService;
            RegistryConfig.SessionRecordingCloudEndpointsService = discovery.SessionRecordingCloudEndpointsService;
            RegistryConfig.MicroappsEndpointsService = discovery.MicroappsEndpointsService;
            RegistryConfig.ZTNAEndpointsService = discovery.ZTNAEndpointsService;

            // discovery.EndpointUrl must be an absolute URI string, because the Uri(string)
            // constructor throws on a null or relative value.
            var endpoints = Send(() => services.GetEndpoints(allowCredUi, FriendlyName, new Uri(discovery.EndpointUrl)));
            // Walks the four known ids; any other ids in the store's list are ignored.
            foreach (var setting in EndpointSettings)
            {
                // An id missing from the list keeps its older stored URL. For example, a list with
                // only ListResources and ListSessions updates those two, while TokenValidationUrl
                // and GetCookiesUrl keep their previous values.
                if (endpoints.Endpoints.TryGetValue(setting.Key, out string url))
                {
                    setting.Value(RegistryConfig, url);
                }
            }
            // Reads the URL back from the config, so without a ListResources entry the previously
            // stored resources URL is used.
            return new Uri(RegistryConfig.ResourcesUrl);
        }

        #endregion

        #region Subscription

        /// <summary>
        /// On a Resource, also sets the local state to subscribed and the store's state to what
        /// it answered.
        /// </summary>
        public ISubscriptionData Subscribe(IDeliveryServicesResource resource, ISubscriptionData workflowData, bool allowCredUi)
        {
            // Sends the workflow data with the subscription and returns the store's subscription
            // data from the reply.
            var response = Send(() => services.AddSubscription(allowCredUi, FriendlyName, resource.SubscriptionUrl, workflowData));
            // Runs only after Send succeeds, so a failed request leaves the local and server
            // states unchanged.
            SetStates(resource, SubscriptionState.Subscribed, response.ResourceState);
            return response.SubscriptionData;
        }

        public void Unsubscribe(IDeliveryServicesResource resource, bool allowCredUi)
        {
            // A delete carries no workflow data, hence the null.
            var response = Send(() => services.DeleteSubscription(allowCredUi, FriendlyName, resource.SubscriptionUrl, null));
            SetStates(resource, SubscriptionState.NotSubscribed, response.ResourceState);
            if (resource is Resource unsubscribed)
            {
                // The store drops the subscription's data with it, playlists included.
                unsubscribed.ServerPlaylists = new List<string>();
            }
        }

        /// <summary>
        /// Sends a Resource's ServerSideDisplayOrder as its subscription's position; nothing to do
        /// when it has none. The store's conflict (the resource is not subscribed) is thrown as a
        /// CommsError.
        /// </summary>
        public void SetServerDisplayOrder(IDeliveryServicesResource resource, bool allowCredUi)
        {
            // Any resource that is not a Resource, or has no order, sends no request at all.
            if (resource is Resource ordered && ordered.ServerSideDisplayOrder.HasValue)
            {
                var data = new SubscriptionData();
                // The invariant culture keeps the number's text the same on every machine; an
                // order of 7 is sent as a one-item list holding "7" under the display-order key.
                data.SetList(ResourceDtoConverter.DisplayOrderKey, new[] { ordered.ServerSideDisplayOrder.Value.ToString(CultureInfo.InvariantCulture) });
                // The response is only checked by Send, which throws on failure; nothing from it
                // is kept.
                Send(() => services.UpdateSubscriptionData(allowCredUi, FriendlyName, ordered.SubscriptionUrl, data));
            }
        }

        private static void SetStates(IDeliveryServicesResource resource, SubscriptionState state, ServerSubscriptionState serverState)
        {
            // Any other IDeliveryServicesResource is left untouched, because only a Resource
            // carries these states.
            if (resource is Resource subscribed)
            {
                subscribed.State = state;
                subscribed.ServerState = serverState;
            }
        }

        #endregion

        #region Launch

        /// <summary>
        /// IcaProvider's GetICAFile; a launch (not a pre-launch) of an enumerated resource is then
        /// recorded on the store. A failed recording is only traced.
        /// </summary>
        public string GetICAFile(string launchUrl, string retryUrl, bool allowCredUi, out string url, bool isRequestForPreLaunch, string transactionId)
        {
            // The ICA file is obtained first; if that throws, no launch is recorded.
            string icaFile = icaProvider.GetICAFile(launchUrl, retryUrl, allowCredUi, out url, isRequestForPreLaunch, transactionId);
            // A launchUrl that is not an absolute URI matches nothing. Otherwise this takes the
            // first enumerated resource with an equal ICA launch URL that also has a record-launch
            // URL.
            Resource launched = Uri.TryCreate(launchUrl, UriKind.Absolute, out Uri launchUri)
                ? enumerated.FirstOrDefault(r => r.IcaLaunchUrl == launchUri && r.RecordLaunchUrl != null)
                : null;
            if (!isRequestForPreLaunch && launched != null)
            {
                // This call bypasses Send, so its failure does not throw here.
                var recorded = services.SendRecordLaunchUrlToServer(launched, transactionId);
                // Both NoContent and Success count as recorded; any other status is traced, and
                // the ICA file is still returned.
                if (recorded.Status != ResponseStatus.NoContent && recorded.Status != ResponseStatus.Success)
                {
                    Trace.Error("Recording the launch of {0} failed: {1}", launched.RID, recorded.Status);
                }
            }
            return icaFile;
        }

        public string GetRadFile(IResource resource, bool allowCredUi)
        {
            return radProvider.GetRadFile(resource, allowCredUi);
        }

        #endregion

        #region Sessions

        /// <summary>
        /// This library draws no UI, so there is no prompt to show.
        /// </summary>
        public override void ShowReconnectionPrompt(int sessionCount, Window owner = null)
        {
        }

        /// <summary>
        /// Lists the sessions through SessionProvider (only disconnected ones in a background
        /// reconnect; internalAppToLookFor, when given, keeps only that resource's) and gets each
        /// one's ICA file from its launch URL. Show(icaFile, resourceId, sessionId, transactionId,
        /// isBackgroundSilentLaunch) launches the file; a session that can't be launched goes to
        /// NotifylaunchError(resourceId, sessionId, transactionId, errorType, errorCode, message).
        /// The other callbacks and arguments are not used.
        /// </summary>
        public override ReconnectStatus ReconnectUserSessions(bool allowCredUi, string internalAppToLookFor, Window owner = null, Func<string, string, string, string, bool?, uint> Show = null, Action<uint, string, uint, string, bool> UpdateLaunchBox = null, Action<string, string, string, string, string, string> NotifylaunchError = null, Action<string, string, string> SetLaunchErrorCode = null, Action<string, string> AddBreadCrumb = null, bool isBackgroundSilentLaunch = false, bool isExplicitRefresh = false, SessionLaunchEvent sessionLaunchEvent = null, SessionLaunchAnalyticsProperties sessionLaunchAnalyticsProperties = null)
        {
            // The trace block covers discovery, enumeration and every per-session launch.
            using (Trace.Block("Provider {0} ReconnectUserSessions", ID))
            {
                // Discovery runs only when no session URL is stored yet; it also refreshes the
                // resources URL and the other stored endpoints, and its return value is not needed
                // here.
                if (string.IsNullOrEmpty(RegistryConfig.SessionUrl))
                {
                    Discover(allowCredUi);
                }
                // Any status other than Success ends the reconnect as Failed, before any callback
                // is called.
                if (sessionProvider.EnumerateSessions(allowCredUi, new Uri(RegistryConfig.SessionUrl), out IList<SessionDto> sessions, isBackgroundSilentLaunch) != ResponseStatus.Success)
                {
                    return ReconnectStatus.Failed;
                }

                // A null or empty internalAppToLookFor keeps every session; otherwise only
                // sessions whose ResourceId equals it exactly are kept.
                var toReconnect = sessions.Where(s => string.IsNullOrEmpty(internalAppToLookFor) || s.ResourceId == internalAppToLookFor).ToList();
                if (toReconnect.Count == 0)
                {
                    // Returned instead of Failed, so a caller can tell that there was nothing to
                    // reconnect apart from an error.
                    return ReconnectStatus.NoSessions;
                }

                // Stays Reconnected unless a session fails. A failure does not stop the loop: with
                // three sessions where the second fails, the first and third are still shown, and
                // Failed is returned.
                var status = ReconnectStatus.Reconnected;
                foreach (SessionDto session in toReconnect)
                {
                    // A fresh id for each session ties the ICA request, the Show call and any
                    // error report together.
                    string transactionId = Guid.NewGuid().ToString();
                    try
                    {
                        // Goes through this class's GetICAFile as a real launch, so a session
                        // whose launch URL matches an enumerated resource is also recorded on the
                        // store.
                        string icaFile = GetICAFile(session.LaunchUrl, null, allowCredUi, out _, false, transactionId);
                        Show?.Invoke(icaFile, session.ResourceId, session.Id, transactionId, isBackgroundSilentLaunch);
                    }
                    catch (Exception e) when (e is CommsError || e is RetryException)
                    {
                        Trace.Error(e, "Reconnecting session {0} of {1} failed", session.Id, session.ResourceId);
                        // For a RetryException, the error type and code passed are null; only the
                        // message is given.
                        NotifylaunchError?.Invoke(session.ResourceId, session.Id, transactionId, (e as CommsError)?.ErrorType?.ToString(), (e as CommsError)?.ErrorCode, e.Message);
                        status = ReconnectStatus.Failed;
                    }
                }
                return status;
            }
        }

        /// <summary>
        /// Returns the store's error id when it could not power the machine off, empty when it did.
        /// A failed request throws its CommsError.
        /// </summary>
        public override string PerformMachinePowerOff(Uri machinePowerOffUrl)
        {
            // The request is sent with ConfigURL as its reference and empty power-off parameters.
            var request = new MachinePowerOffRequest(machinePowerOffUrl, ConfigURL, new MachinePowerOffParametersDto());
            // Starts as null; whatever the call writes back through ref is not kept.
            string secondaryToken = null;
            // Wrapped in Send, so a failed HTTP exchange throws before the status is read.
            var response = Send(() => new MachinePowerOffResponse(services.SendReceiveWithToken(request, false, ref secondaryToken)));
            // Any status other than Success returns the store's error id in place of an empty
            // string.
            return response.MachinePowerOffStatus == MachinePowerOffResponse.MachinePowerOffStatusEnum.Success ? string.Empty : response.MachinePowerOffErrorId;
        }

        #endregion

        #region Inactivity

        /// <summary>
        /// Set by OnProviderInitialized; LogOffHandler invokes it after the token is dropped.
        /// </summary>
        public Action<InactivityLogOffArgs> InactivityLogOffInitiated { get; set; }

        /// <summary>
        /// Forgets the secondary token and tells the host through InactivityLogOffInitiated.
        /// </summary>
        public void LogOffHandler(bool isExplicitLogoff)
        {
            // Passing true keeps the user name, so only the secondary token is forgotten.
            FlushCredentials(true);
            InactivityLogOffInitiated?.Invoke(new InactivityLogOffArgs { ConfigURL = ConfigURL, ExplicitLogoff = isExplicitLogoff });
        }

        public void ResetInactivityTimer()
        {
            // Does nothing before initialization or after disposal.
            inactivityTimer?.Reset();
        }

        public void InitiateInactivityTimerLogOff()
        {
            inactivityTimer?.InitiateLogoff();
        }

        public bool CheckIfItsTimetoLogOffOnStart()
        {
            // Without a timer this is false, so there is no log-off on start.
            return inactivityTimer != null && inactivityTimer.CheckIfItsTimeToLogOffOnStart();
        }

        public void DisposeInactivityTimer()
        {
            inactivityTimer?.Dispose();
            // Nulling the field turns later timer calls into no-ops and keeps a second dispose
            // from reaching the old timer.
            inactivityTimer = null;
        }

        /// <summary>
        /// Starts the inactivity timer (it only runs for a cloud account with an inactivity
        /// timeout) and logs off at once when the timeout passed while the host was not running.
        /// </summary>
        public void OnProviderInitialized(Action<InactivityLogOffArgs> OnInitiated, IDispatcher dispatcher, ILaunchErrorHandler errorHandler)
        {
            // Stored first, because the log-off that may follow below invokes it.
            InactivityLogOffInitiated = OnInitiated;
            // Any timer from an earlier initialization is disposed before the new one replaces it.
            DisposeInactivityTimer();
            // LogOffHandler becomes the timer's log-off action. The toast shows the store URL's
            // host and the friendly name, and with no State or toast handler, no toast is shown.
            inactivityTimer = new InactivityTimer(this, State?.InactivityToastHandler, LogOffHandler,
                () => State?.InactivityToastHandler?.ShowInactivityToast(GetStoreURL().Host, FriendlyName), true);
            // Checked straight after the timer is created: either the log-off runs as not
            // explicit, or the countdown starts through the reset.
            if (CheckIfItsTimetoLogOffOnStart())
            {
                LogOffHandler(false);
            }
            else
            {
                ResetInactivityTimer();
            }
        }

        public void Dispose()
        {
            // Disposing only involves the timer; the service set and helpers are not disposed
            // here.
            DisposeInactivityTimer();
        }

        #endregion

        /// <summary>
        /// Sends a request and returns its response when it succeeded; otherwise throws the
        /// CommsError that CommsErrorConverter maps for it.
        /// </summary>
        private T Send<T>(Func<T> request) where T : IProcessedResponse
        {
            T response;
            try
            {
                // Running the call inside the try lets an authentication failure raised while the
                // request is made be converted too.
                response = request();
            }
            catch (DSAuthException e)
            {
                // Only DSAuthException is converted; any other exception passes up unchanged.
                throw CommsErrorConverter.Convert(e, this);
            }

            // A null result means the response counts as a success; anything else is the error to
            // throw.
            var error = CommsErrorConverter.Convert(response, this);
            if (error != null)
            {
                throw error;
            }
            // Reached only for a response the converter accepted, so callers can use its content
            // directly.
            return response;
        }
    }
}
