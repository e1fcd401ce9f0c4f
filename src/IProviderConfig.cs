using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Settings for one configured store: endpoint URLs, user identity, admin and user enablement
    /// flags, leasing, migration and telemetry values. Most values are plain strings, so a missing
    /// value is null or empty rather than a typed default.
    /// </summary>
    public interface IProviderConfig
    {
        string ConfiguredByAdministrator { get; set; }

        string ConfigUrl { get; set; }
        string GatewayUrl { get; set; }
        string SourceAddress { get; set; }
        bool IsDiscoveredByEmail { get; set; }
        string SessionUrl { get; set; }
        string ResourcesUrl { get; set; }
        string WebStoreUrl { get; set; }
        string GetCookiesUrl { get; set; }
        string Description { get; set; }
        string TokenValidationUrl { get; set; }
        string TokenServiceUrl { get; set; }
        string AuthEndpointUrl { get; set; }
        string TrampolineServiceEndpointUrl { get; set; }
        string MicroappsEndpointsService { get; set; }
        string ZTNAEndpointsService { get; set; }
        string ServiceRecordID { get; set; }
        string UserName { get; set; }
        string CustomerId { get; set; }
        string StoreGuid { get; set; }
        string UserGuid { get; set; }
        string UserOid { get; set; }
        string UserSID { get; set; }
        string DisplayName { get; set; }
        string ConnectionId { get; set; }

        // copy from server. True indicates that Admin has enabled the store.
        bool EnabledByAdmin { get; set; }
        // True indicates that the user has enabled the store. This value could be null.
        bool? EnabledUserOverride { get; set; }
        /// <summary>
        /// Per its own note, this setter only does work when the GACS addition allow type is
        /// "trusted" and the value is false, which runs a check against the trusted list. Setting
        /// it to true does nothing.
        /// </summary>
        bool DisabledByGACS { get; set; } // if GACSStoreAddtionAllowType is set to "trusted", setting DisabledByGACS=false will check against trusted list, setting to true is a no-op
        string FriendlyName { get; set; } //user config
        string StoreName { get; set; } // a copy from server
        string NameEnforcedByAdmin { get; set; }

        string AnalyticsServiceStoreUrl { get; set; }
        /// <summary>
        /// Read-only identifier for this store. Code that needs a stable key for the store should
        /// use this rather than a URL or a name.
        /// </summary>
        string ID { get; }
        /// <summary>
        /// Looks up a configuration value by property name. Callers should not assume a non-null
        /// result for names that are not set.
        /// </summary>
        string GetProperty(string propName);
        /// <summary>
        /// Changes one roaming account endpoint, chosen by property name.
        /// </summary>
        void UpdateRoamingAccountEndpoints(string propName, string propValue);

        string NgsPolicyUrl { get; set; }
        string NgsPolicyUrlSecure { get; set; }
        string NgsPublicCertUrl { get; set; }
        string SecureBrowserPolicyUrl { get; set; }

        string SessionRecordingPolicy { get; set; }
        string SessionRecordingEndpointData { get; set; }

        string SpaSessionEndpointUrl { get; set; }
        bool? IsCloudAccount { get; set; }

        //Leasing
        string LeasingEndpointsService { get; set; }
        string Lease_PropertiesUrl { get; set; }
        string Lease_CachedProperties { get; set; }
        /// <summary>
        /// Has no setter. It is expected to change when Lease_CachedProperties is assigned, so read
        /// it to judge how stale the cached lease properties are.
        /// </summary>
        System.DateTime Lease_CachedPropertiesLastUpdated { get; }
        string Lease_CallHomeURL { get; set; }
        string LeasingSyncEndpointsService { get; set; }
        string SessionRecordingCloudEndpointsService { get; set; }
        string LeaseSync_GetRootMetadataUrl { get; set; }
        string LeaseSync_GetFileUrl { get; set; }
        string LeaseSync_GetFilesUrl { get; set; }
        string LeaseSync_GetChildrenMetadataUrl { get; set; }
        /// <summary>
        /// A count held as a string, like several other telemetry values here. Parse it before
        /// comparing.
        /// </summary>
        string LeaseSync_TriggerCount { get; set; }
        bool UseGetFilesEndpoint { get; set; }

        //Proximity Detection
        Beacons Beacons { get; set; }
        IList<Gateway> Gateways { get; set; }

        //Workspace Migration
        string WSMigrationStatus { get; set; } // stores WSMigrationStatus enums.
        /// <summary>
        /// Unsigned, so it cannot go negative. Incrementing past uint.MaxValue wraps to zero when
        /// unchecked.
        /// </summary>
        uint MigrationSkipCount { get; set; } // indicates how many times user dismissed the wanring dialog.
        StoreConfigurationStatus StoreConfigurationStatus { get; set; }
        string WSMigrationUrl { get; set; }

        //AAD
        JObject IdpClientConfig { get; set; }

        // "always use preferred desktop" feature in receiver. This value is set to true if the
        // "show these desktops on my device" in the desktop lock is not checked, meaning that
        // the user wants all desktops to be preferred desktops.
        // This property here is to provide config data exchange between ReceiverConfiguration
        // and Package\DeliveryServicesClient.
        bool UserEnabledDesktopShortcuts { get; set; }

        // Added in 22.4.0 for the purpose of capturing returned value of "type" in storefront discovery response
        string StoreType { get; set; }

        /// <summary>
        /// Marks the store treated as the primary one. Nothing in this contract stops more than one
        /// config from setting it.
        /// </summary>
        bool IsPrimaryStore { get; set; }

        string FtuUrl { get; set; }

        //Default gateway location based on CDS proximity detection cloudAccountType is 1 in discovery
        string DefaultGatewayLocation { get; set; } // CDS will consume

        //NetworkLocaion is zone identifier for CDS C2A
        string NetworkLocation { get; set; } // Device network symbolic; Workspace will consume;
        // Quick launch telemetry
        string PublishedAppsCount { get; set; }

        // This is read from the GACS enablement response, no set.
        string PublicGACSEndpoint { get; set; }

        // This is read from the GACS enablement response, no set.
        string PrivateGACSEndpoint { get; set; }

        // This is also read from G-ACS enablement response, no set.
        string GacsStoreAdditionAllowType { get; set; }

        //Connection lease
        string ConnectionLeaseEnabled { get; set; }
        string LeasableApps { get; set; }
        string LeasableDesktops { get; set; }

        //cl-sync telemetry
        string ClSyncFailures { get; set; }
        string ClSyncLastSuccess { get; set; }
        string ServiceTicketsUrl { get; set; }

        //logged-out telemetry
        bool IsUserLoggedout { get; set; }
        string LastLoggedOutTime { get; set; }

        string ClSyncLastExceptionCode { get; set; }
    }
}
