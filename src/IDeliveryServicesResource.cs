using System;
using System.Collections.Generic;
using System.ComponentModel;
using Dazzle.Model;
using Obrotro.DeliveryServices.DazzleResources.Contract;
using Dazzle.DeliveryServicesClient.DeliveryServices.Uris;
using ClientTypes = Dazzle.Model.ClientTypes;
using ResourceType = Dazzle.Model.ResourceType;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Interface to a Delivery Services resource.
    /// This interface provides access to the various attributes of a Delivery Services
    /// resource node.
    /// </summary>
    public interface IDeliveryServicesResource : IResource, INotifyPropertyChanged, IResourceViewModel, IDbDump
    {
        /// <summary>
        /// URI of the resource node.
        /// </summary>
        Uri ResourceUrl { get; }
        /// <summary>
        /// Base URI for images.
        /// </summary>
        ImageUri BaseImageUrl { get; }
        /// <summary>
        /// URI for the icon.
        /// </summary>
        ImageUri IconUrl { get; }
        /// <summary>
        /// URI from which to get a launch (ICA) file.
        /// </summary>
        Uri IcaLaunchUrl { get; }
        /// <summary>
        /// URI from which to get a launch record (recording the launch).
        /// </summary>
        Uri RecordLaunchUrl { get; }
        /// <summary>
        /// URI from which to get a launch (RDE) file.
        /// </summary>
        Uri RadeLaunchUrl { get; }

        /// <summary>
        /// URI to subscribe to the resource.
        /// </summary>
        Uri SubscriptionUrl { get; }

        /// <summary>
        /// Collection of FileType objects.
        /// </summary>
        IList<FileType> FileTypes { get; }

        /// <summary>
        /// Retrieves the icon of this resource.
        /// </summary>
        /// <returns></returns>
        byte[] GetIcon(bool allowCredUi);

        /// <summary>
        /// License type for this resource class.
        /// </summary>
        RadeLicenseType RadeLicenseType { get; }

        /// <summary>
        /// RDE mode setting for this resource class.
        /// </summary>
        RadeOfflineMode RadeOfflineMode { get; }

        /// <summary>
        /// ClientType Flags that is used to filter by AppType
        /// </summary>
        ClientTypes ClientTypes { get; }

        /// <summary>
        /// URL for content redirection.
        /// This is provided by the store if it has a corresponding content redirection point.
        /// This is only for Remote Application Delivery
        /// </summary>
        String ContentAddress { get; }

        /// <summary>
        /// URL for content redirection SSO.
        /// This is provided by the store if it has a corresponding content redirection point.
        /// This is only for Remote Content Delivery
        /// </summary>
        String ContentSSOAddress { get; }

        /// <summary>
        /// Type of this resource.
        /// </summary>
        ResourceType ResourceType { get; }

        /// <summary>
        /// Store ID.
        /// </summary>
        string IdWithinFarm { get; }

        /// <summary>
        /// Merges values from the provided server version of this instance.
        /// </summary>
        void MergeFromServerVersion(IDeliveryServicesResource resource);


        /// <summary>
        /// Additional information on how the application is delivered.
        /// </summary>
        WorkflowTypes WorkflowTypes { get; }

        /// <summary>
        /// The store is sending a coarse hint about the launch path. This, relayed by UDS, VDA or some broker,
        /// is really a hint that the user might not be on the network and VPN connection would be needed.
        /// It's meant to be advisory, and does not guarantee that the batch launch path contain this dominant
        /// manner of access.
        /// So, true value means - "Things are locked down and VPN access will be required for users to access the resource."
        /// </summary>
        bool VPNLaunchHint { get; }

        /// <summary>
        /// Attribute used to flag an application as one that is an aggregated application launched from a broker agent
        /// </summary>
        Nullable<bool> AggregatedResource { get; }

        /// <summary>
        /// If the resource is part of a Wehost delivery groups, contains the resourceId to identify it correctly.
        /// </summary>
        string PublisherResourceId { get; }

        /// <summary>
        /// Name of the resource as returned by Aggregated broker.
        /// </summary>
        string PublisherName { get; }

        /// <summary>
        /// REquired resource key if supplied as part of resource privilege list
        /// </summary>
        string ResourceKey { get; }

        /// <summary>
        /// Launch cancel url
        /// </summary>
        Uri LaunchCancelUrl { get; }
        /// <summary>
        /// powerOff url
        /// </summary>
        Uri PoweroffUrl { get; }

        /// <summary>
        /// indicates whether resource supports inspect connection feature or not as part of llfeature set
        /// </summary>
        bool SupportsInspectConnection { get; }

        /// <summary>
        /// Error text shown with this resource.
        /// </summary>
        string ErrorDetails { get; }

        /// <summary>
        /// Whether the user pressed the fix button for this resource.
        /// </summary>
        bool IsFixButtonClicked { get; }
    }
}
