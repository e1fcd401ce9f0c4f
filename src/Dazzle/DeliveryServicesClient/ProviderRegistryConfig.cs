/*
 * Stores and reads each account setting as a text value in the account's registry key. Every
 * property getter calls Get, GetBool or GetJson, and every setter calls Set or SetJson; the
 * compiler fills in the calling property's name, which becomes the registry value name. Nothing is
 * cached, so each access goes to the registry. Reads fall back to a default (false, 0, null or the
 * enum default) when the text is missing or unreadable. Only Lease_CachedProperties writes more
 * than one value when set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// The settings of one store account, kept as values of the account's registry key. Each value
    /// is named after its property and held as text: True/False for flags, JSON for structured
    /// values, an empty text for null. The key is opened by its name for every read and write, so
    /// the config keeps working after the handle it was made from is closed.
    /// </summary>
    public class ProviderRegistryConfig : IProviderConfig
    {
        /// <summary>
        /// Every read and write goes through this registry, addressed by keyName.
        /// </summary>
        private readonly IRegistry registry;
        /// <summary>
        /// The key's full name, not an open key, so no handle has to stay open for the life of the
        /// config.
        /// </summary>
        private readonly string keyName;

        public ProviderRegistryConfig(IRegistry registry, IRegistryKey key)
        {
            this.registry = registry;
            // Only the name is taken from key, so the caller keeps ownership of the handle and may
            // close it.
            keyName = key.Name;
        }

        /// <summary>
        /// The name of the account's key (the last part of its full name).
        /// </summary>
        public string ID
        {
            // For a key name ending in "Accounts\Store1" this gives "Store1"; a name with no
            // backslash gives -1 + 1 = 0, so the whole name is returned.
            get { return keyName.Substring(keyName.LastIndexOf('\\') + 1); }
        }

        public string GetProperty(string propName)
        {
            // A missing value gives null through the ?. operator; any other stored value is
            // returned as its ToString text.
            return registry.GetValue(keyName, propName)?.ToString();
        }

        /// <summary>
        /// Passes propName explicitly, so this can write any value name rather than the caller's
        /// member name; note that Set takes the value first and the name second.
        /// </summary>
        public void UpdateRoamingAccountEndpoints(string propName, string propValue)
        {
            Set(propValue, propName);
        }

        /// <summary>
        /// Setting it also stamps Lease_CachedPropertiesLastUpdated with the current time.
        /// </summary>
        public string Lease_CachedProperties
        {
            get { return Get(); }
            set
            {
                // Written under the name Lease_CachedProperties, before the timestamp, so the
                // stamp is only written once this write has returned.
                Set(value);
                // The round-trip "o" format of local time keeps the UTC offset, which the getter's
                // RoundtripKind parse turns back into a local DateTime.
                Set(DateTime.Now.ToString("o", CultureInfo.InvariantCulture), nameof(Lease_CachedPropertiesLastUpdated));
            }
        }

        /// <summary>
        /// DateTime.MinValue until Lease_CachedProperties is first set.
        /// </summary>
        public DateTime Lease_CachedPropertiesLastUpdated
        {
            // No setter exists; the value is only written when Lease_CachedProperties is set, and
            // text that does not parse also reads as MinValue.
            get { return DateTime.TryParse(Get(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime time) ? time : DateTime.MinValue; }
        }

        public string ConfiguredByAdministrator { get { return Get(); } set { Set(value); } }
        public string ConfigUrl { get { return Get(); } set { Set(value); } }
        public string GatewayUrl { get { return Get(); } set { Set(value); } }
        public string SourceAddress { get { return Get(); } set { Set(value); } }
        /// <summary>
        /// Flags read as false when the value is missing or is neither True nor False; setting true
        /// writes the text "True".
        /// </summary>
        public bool IsDiscoveredByEmail { get { return GetBool() ?? false; } set { Set(value); } }
        public string SessionUrl { get { return Get(); } set { Set(value); } }
        public string ResourcesUrl { get { return Get(); } set { Set(value); } }
        public string WebStoreUrl { get { return Get(); } set { Set(value); } }
        public string GetCookiesUrl { get { return Get(); } set { Set(value); } }
        public string Description { get { return Get(); } set { Set(value); } }
        public string TokenValidationUrl { get { return Get(); } set { Set(value); } }
        public string TokenServiceUrl { get { return Get(); } set { Set(value); } }
        public string AuthEndpointUrl { get { return Get(); } set { Set(value); } }
        public string TrampolineServiceEndpointUrl { get { return Get(); } set { Set(value); } }
        public string MicroappsEndpointsService { get { return Get(); } set { Set(value); } }
        public string ZTNAEndpointsService { get { return Get(); } set { Set(value); } }
        public string ServiceRecordID { get { return Get(); } set { Set(value); } }
        public string UserName { get { return Get(); } set { Set(value); } }
        public string CustomerId { get { return Get(); } set { Set(value); } }
        public string StoreGuid { get { return Get(); } set { Set(value); } }
        public string UserGuid { get { return Get(); } set { Set(value); } }
        public string UserOid { get { return Get(); } set { Set(value); } }
        public string UserSID { get { return Get(); } set { Set(value); } }
        public string DisplayName { get { return Get(); } set { Set(value); } }
        public string ConnectionId { get { return Get(); } set { Set(value); } }
        public bool EnabledByAdmin { get { return GetBool() ?? false; } set { Set(value); } }
        /// <summary>
        /// Can hold three states: setting null writes empty text, which GetBool turns back into
        /// null, so null survives a write and a read.
        /// </summary>
        public bool? EnabledUserOverride { get { return GetBool(); } set { Set(value); } }
        public bool DisabledByGACS { get { return GetBool() ?? false; } set { Set(value); } }
        public string FriendlyName { get { return Get(); } set { Set(value); } }
        public string StoreName { get { return Get(); } set { Set(value); } }
        public string NameEnforcedByAdmin { get { return Get(); } set { Set(value); } }
        public string AnalyticsServiceStoreUrl { get { return Get(); } set { Set(value); } }
        public string NgsPolicyUrl { get { return Get(); } set { Set(value); } }
        public string NgsPolicyUrlSecure { get { return Get(); } set { Set(value); } }
        public string NgsPublicCertUrl { get { return Get(); } set { Set(value); } }
        public string SecureBrowserPolicyUrl { get { return Get(); } set { Set(value); } }
        public string SessionRecordingPolicy { get { return Get(); } set { Set(value); } }
        public string SessionRecordingEndpointData { get { return Get(); } set { Set(value); } }
        public string SpaSessionEndpointUrl { get { return Get(); } set { Set(value); } }
        public bool? IsCloudAccount { get { return GetBool(); } set { Set(value); } }
        public string LeasingEndpointsService { get { return Get(); } set { Set(value); } }
        public string Lease_PropertiesUrl { get { return Get(); } set { Set(value); } }
        public string Lease_CallHomeURL { get { return Get(); } set { Set(value); } }
        public string LeasingSyncEndpointsService { get { return Get(); } set { Set(value); } }
        public string SessionRecordingCloudEndpointsService { get { return Get(); } set { Set(value); } }
        public string LeaseSync_GetRootMetadataUrl { get { return Get(); } set { Set(value); } }
        public string LeaseSync_GetFileUrl { get { return Get(); } set { Set(value); } }
        public string LeaseSync_GetFilesUrl { get { return Get(); } set { Set(value); } }
        public string LeaseSync_GetChildrenMetadataUrl { get { return Get(); } set { Set(value); } }
        public string LeaseSync_TriggerCount { get { return Get(); } set { Set(value); } }
        public bool UseGetFilesEndpoint { get { return GetBool() ?? false; } set { Set(value); } }
        /// <summary>
        /// Setting null stores empty text, which reads back as null; text that is not valid JSON
        /// makes the getter throw from DeserializeObject.
        /// </summary>
        public Beacons Beacons { get { return GetJson<Beacons>(); } set { SetJson(value); } }
        public IList<Gateway> Gateways { get { return GetJson<List<Gateway>>(); } set { SetJson(value); } }
        public string WSMigrationStatus { get { return Get(); } set { Set(value); } }
        /// <summary>
        /// Text that is not a whole number in the uint range reads as 0: for example "3" gives 3,
        /// while "-1" or "abc" gives 0.
        /// </summary>
        public uint MigrationSkipCount { get { return uint.TryParse(Get(), out uint count) ? count : 0; } set { Set(value); } }
        /// <summary>
        /// Enum.TryParse here is case-sensitive and accepts names or numbers; any other text reads
        /// as the enum's default. Setting writes the member's name.
        /// </summary>
        public StoreConfigurationStatus StoreConfigurationStatus { get { return Enum.TryParse(Get(), out StoreConfigurationStatus status) ? status : default; } set { Set(value); } }
        public string WSMigrationUrl { get { return Get(); } set { Set(value); } }
        public JObject IdpClientConfig { get { return GetJson<JObject>(); } set { SetJson(value); } }
        public bool UserEnabledDesktopShortcuts { get { return GetBool() ?? false; } set { Set(value); } }
        public string StoreType { get { return Get(); } set { Set(value); } }
        public bool IsPrimaryStore { get { return GetBool() ?? false; } set { Set(value); } }
        public string FtuUrl { get { return Get(); } set { Set(value); } }
        public string DefaultGatewayLocation { get { return Get(); } set { Set(value); } }
        public string NetworkLocation { get { return Get(); } set { Set(value); } }
        public string PublishedAppsCount { get { return Get(); } set { Set(value); } }
        public string PublicGACSEndpoint { get { return Get(); } set { Set(value); } }
        public string PrivateGACSEndpoint { get { return Get(); } set { Set(value); } }
        public string GacsStoreAdditionAllowType { get { return Get(); } set { Set(value); } }
        public string ConnectionLeaseEnabled { get { return Get(); } set { Set(value); } }
        public string LeasableApps { get { return Get(); } set { Set(value); } }
        public string LeasableDesktops { get { return Get(); } set { Set(value); } }
        public string ClSyncFailures { get { return Get(); } set { Set(value); } }
        public string ClSyncLastSuccess { get { return Get(); } set { Set(value); } }
        public string ServiceTicketsUrl { get { return Get(); } set { Set(value); } }
        public bool IsUserLoggedout { get { return GetBool() ?? false; } set { Set(value); } }
        public string LastLoggedOutTime { get { return Get(); } set { Set(value); } }
        public string ClSyncLastExceptionCode { get { return Get(); } set { Set(value); } }

        /// <summary>
        /// The registry value name is the calling property's name, so renaming a property makes it
        /// read and write a different value, and anything stored under the old name is no longer
        /// seen.
        /// </summary>
        private string Get([CallerMemberName] string name = null)
        {
            return GetProperty(name);
        }

        /// <summary>
        /// Null when the value is missing or is not True or False.
        /// </summary>
        private bool? GetBool([CallerMemberName] string name = null)
        {
            // bool.TryParse ignores case, so "true" and "TRUE" both read as true.
            return bool.TryParse(Get(name), out bool value) ? value : (bool?)null;
        }

        private T GetJson<T>([CallerMemberName] string name = null)
        {
            string json = Get(name);
            // Missing or empty text gives default(T), which is null for the reference types used
            // here.
            return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
        }

        private void Set(object value, [CallerMemberName] string name = null)
        {
            // The invariant culture gives "True"/"False" for flags, digits for numbers and names
            // for enums; a null value becomes empty text rather than deleting the registry value.
            registry.SetValue(keyName, name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private void SetJson(object value, [CallerMemberName] string name = null)
        {
            // Null is passed on as null, which Set stores as empty text, so GetJson later returns
            // default.
            Set(value == null ? null : JsonConvert.SerializeObject(value), name);
        }
    }
}
