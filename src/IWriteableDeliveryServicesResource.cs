using System.Collections.Generic;
using System.ComponentModel;
using Dazzle.DeliveryServicesClient.DeliveryServices.Uris;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// A resource view whose server-sourced fields the store client fills in while parsing
    /// enumeration.
    /// </summary>
    public interface IWriteableDeliveryServicesResource : IDeliveryServicesResource, IResource,
        INotifyPropertyChanged, IResourceViewModel, IDbDump
    {
        System.Uri ResourceUrl { get; set; }
        ImageUri BaseImageUrl { get; set; }
        ImageUri IconUrl { get; set; }
        System.Uri IcaLaunchUrl { get; set; }
        System.Uri RadeLaunchUrl { get; set; }
        System.Uri RecordLaunchUrl { get; set; }
        List<string> WhiteListUrlForDownload { get; set; }    // full url include scheme and host, but without path for each allowed item
        string FriendlyName { get; set; }
        string Description { get; set; }
        IList<FileType> FileTypes { get; set; }

        /// <summary>
        /// if rde protocol version is 2.0, this will only capture "OFFLINE" recommendation. We cannot set it
        /// to online because we need Workspace to give us something to work on(.rad into .rdp translation).
        /// For any higher rade protocol version, this may be set to ONLINE or OFFLINE.
        /// </summary>
        RecommendedMode Recommended { get; set; }
        RadeLicenseType RadeLicenseType { get; set; }
        RadeOfflineMode RadeOfflineMode { get; set; }
        ClientTypes ClientTypes { get; set; }
        string ContentAddress { get; set; }
        string ContentSSOAddress { get; set; }
        /// <summary>
        /// Only XenApp resources use ShowOnDesktop, so ResourceType decides whether that flag means
        /// anything.
        /// </summary>
        ResourceType ResourceType { get; set; }
        System.Uri SubscriptionUrl { get; set; }
        IDeliveryServicesProvider Provider { get; set; }
        string IdWithinFarm { get; set; }
        ObrotroOnlinePromptMode? ObrotroOnlinePromptMode { get; set; }
        string SubscriptionResponseReason { get; set; }

        WorkflowTypes WorkflowTypes { get; set; }

        /// <summary>
        /// Indicate if this is a VPN app. If so, this app shall be enumerated with the resource.
        /// </summary>
        bool VPNLaunchHint { get; set; }
        string Keywords { get; set; }

        bool? AggregatedResource { get; set; } // does this resource comes from entitlement generated? True means yes. Smart control needs this info.
        string PublisherResourceId { get; set; } // for control
        /// <summary>
        /// Holds a copy of Provider.StoreName. It has to be kept in step when the provider's name
        /// changes.
        /// </summary>
        string PublisherName { get; set; } // will be a copy of Provider.StoreName
        bool ShowOnDesktop { get; set; } //default value is specified in XenAppProvider; the user can change this value in Account Manager. Only applies to XenApp resources.
        bool ShowOnStartmenu { get; set; }
        string StartmenuFolder { get; set; }
        /// <summary>
        /// Chooses between the cached peer address and the real VDA address.
        /// </summary>
        bool vPrefer { get; set; } // see obrotro.deliveryservice.resource.contract.SmickrtClientPolicyDto.VPluginPolicyDto.VPreferDto- boolean indicates whether to use cached Peer or VDA real IP address.
        string appLimit { get; set; } // see obrotro.deliveryservice.resource.contract.SmickrtClientPolicyDto.VPluginPolicyDto.VPreferDto
        /// <summary>
        /// The expected values are "ICA" = 0 and "RDP" = 1, stored as text.
        /// </summary>
        string path { get; set; } // see obrotro.deliveryservice.resource.contract.SmickrtClientPolicyDto.VPluginPolicyDto.VPreferDto - values should be in this enum {"ICA" = 0, "RDP" = 1}
        string commandLineArgument { get; set; }
        string workingDirectory { get; set; }
        bool isLocalLaunchSuccessfull { get; set; }
        string ssourl { get; set; }
        string ssodata { get; set; }
        string ResourceKey { get; set; }
        string LaunchPreference { get; set; }
        bool LeaseSupported { get; set; }
        string LeaseType { get; set; }
        /// <summary>
        /// A double is used so that a version like 2.0 compares numerically.
        /// </summary>
        double LeaseVersion { get; set; }
        System.Uri LaunchCancelUrl { get; set; }
        System.Uri PoweroffUrl { get; set; }
        bool SupportsInspectConnection { get; set; }
        string ErrorDetails { get; set; }
        bool IsFixButtonClicked { get; set; }

    }
}
