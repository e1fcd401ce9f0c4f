using System;
using System.Collections.Generic;
using System.ComponentModel;
using Dazzle.DeliveryServicesClient.DeliveryServices.Uris;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// A resource of a Delivery Services store: what the store sent for it (filled in by
    /// ResourceDtoConverter), and the user's subscription to it on this machine and on the store.
    /// </summary>
    public class Resource : IWriteableDeliveryServicesResource
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region IResource

        /// <summary>
        /// The store's id of the resource.
        /// </summary>
        public string RID
        {
            get { return IdWithinFarm; }
        }

        #endregion

        #region Sent by the store

        public string IdWithinFarm { get; set; }
        public Uri ResourceUrl { get; set; }
        public ImageUri BaseImageUrl { get; set; }
        public ImageUri IconUrl { get; set; }
        public Uri IcaLaunchUrl { get; set; }
        public Uri RadeLaunchUrl { get; set; }
        public Uri RecordLaunchUrl { get; set; }
        public Uri SubscriptionUrl { get; set; }
        public List<string> WhiteListUrlForDownload { get; set; }
        public string FriendlyName { get; set; }
        public string Description { get; set; }
        public IList<FileType> FileTypes { get; set; } = new List<FileType>();
        public RecommendedMode Recommended { get; set; }
        public RadeLicenseType RadeLicenseType { get; set; }
        public RadeOfflineMode RadeOfflineMode { get; set; }
        public ClientTypes ClientTypes { get; set; }
        public string ContentAddress { get; set; }
        public string ContentSSOAddress { get; set; }
        public ResourceType ResourceType { get; set; }

        public ObrotroOnlinePromptMode? ObrotroOnlinePromptMode { get; set; }
        public string SubscriptionResponseReason { get; set; }
        public WorkflowTypes WorkflowTypes { get; set; }
        public bool VPNLaunchHint { get; set; }

        /// <summary>
        /// The store's keywords, separated by spaces.
        /// </summary>
        public string Keywords { get; set; }
        public bool? AggregatedResource { get; set; }
        public string PublisherResourceId { get; set; }
        public string PublisherName { get; set; }
        public bool vPrefer { get; set; }
        public string appLimit { get; set; }
        public string path { get; set; }
        public string commandLineArgument { get; set; }
        public string workingDirectory { get; set; }
        public string ssourl { get; set; }
        public string ssodata { get; set; }
        public string ResourceKey { get; set; }
        public string LaunchPreference { get; set; }
        public bool LeaseSupported { get; set; }
        public string LeaseType { get; set; }
        public double LeaseVersion { get; set; }
        public Uri LaunchCancelUrl { get; set; }
        public Uri PoweroffUrl { get; set; }
        public bool SupportsInspectConnection { get; set; }

        #endregion

        #region Kept on this machine

        public IDeliveryServicesProvider Provider { get; set; }
        public bool ShowOnDesktop { get; set; }
        public bool ShowOnStartmenu { get; set; }
        public string StartmenuFolder { get; set; }
        public bool isLocalLaunchSuccessfull { get; set; }
        public string ErrorDetails { get; set; }
        public bool IsFixButtonClicked { get; set; }

        #endregion

        #region Subscription

        /// <summary>
        /// The user's subscription as this machine sees it.
        /// </summary>
        public SubscriptionState State { get; set; }

        /// <summary>
        /// The subscription as the store last reported it.
        /// </summary>
        public ServerSubscriptionState ServerState { get; set; }

        /// <summary>
        /// The playlists the resource is in on this machine.
        /// </summary>
        public IList<string> Playlists { get; set; } = new List<string>();

        /// <summary>
        /// The playlists the store last reported for the resource.
        /// </summary>
        public IList<string> ServerPlaylists { get; set; } = new List<string>();

        /// <summary>
        /// The position the store keeps for the resource, if any.
        /// </summary>
        public int? ServerSideDisplayOrder { get; set; }

        /// <summary>
        /// Only a resource with a subscription URL can be subscribed on the store.
        /// </summary>
        public bool SupportsServerSideSubscription
        {
            get { return SubscriptionUrl != null; }
        }

        public bool IsStateOutOfSync()
        {
            return State.IsLogicallySubscribed() != ServerState.IsSubscribed();
        }

        public bool ArePlaylistsOutOfSync()
        {
            return !Playlist.EqualsUnordered(Playlists, ServerPlaylists);
        }

        #endregion

        public byte[] GetIcon(bool allowCredUi)
        {
            return Provider.GetIcon(this, allowCredUi);
        }

        /// <summary>
        /// Takes every value the store sends from a fresh copy of this resource, and keeps what
        /// belongs to this machine (its subscription state, playlists, provider and settings).
        /// </summary>
        public void MergeFromServerVersion(IDeliveryServicesResource resource)
        {
            ResourceUrl = resource.ResourceUrl;
            BaseImageUrl = resource.BaseImageUrl;
            IconUrl = resource.IconUrl;
            IcaLaunchUrl = resource.IcaLaunchUrl;
            RadeLaunchUrl = resource.RadeLaunchUrl;
            RecordLaunchUrl = resource.RecordLaunchUrl;
            SubscriptionUrl = resource.SubscriptionUrl;
            RadeLicenseType = resource.RadeLicenseType;
            RadeOfflineMode = resource.RadeOfflineMode;
            ClientTypes = resource.ClientTypes;
            ContentAddress = resource.ContentAddress;
            ResourceType = resource.ResourceType;
            WorkflowTypes = resource.WorkflowTypes;
            ResourceKey = resource.ResourceKey;
            LaunchCancelUrl = resource.LaunchCancelUrl;
            PoweroffUrl = resource.PoweroffUrl;
            SupportsInspectConnection = resource.SupportsInspectConnection;

            if (resource is Resource server)
            {
                FriendlyName = server.FriendlyName;
                Description = server.Description;
                Keywords = server.Keywords;
                ServerState = server.ServerState;
                ServerPlaylists = server.ServerPlaylists;
                ServerSideDisplayOrder = server.ServerSideDisplayOrder;
                LaunchPreference = server.LaunchPreference;
                LeaseSupported = server.LeaseSupported;
                LeaseType = server.LeaseType;
                LeaseVersion = server.LeaseVersion;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public override string ToString()
        {
            return RID;
        }
    }
}
