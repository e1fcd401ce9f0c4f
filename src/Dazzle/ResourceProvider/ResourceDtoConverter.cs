using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Dazzle.DeliveryServicesClient;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.DeliveryServicesClient.DeliveryServices.Uris;
using Dazzle.Logger;
using Dazzle.Model;
using Obrotro.DeliveryServices.DazzleResources.Contract;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using ResourceType = Dazzle.DeliveryServicesClient.ResourceType;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Builds a Resource from a resource DTO of the store's reply.
    /// </summary>
    public static class ResourceDtoConverter
    {
        private const string ClLaunchMetadataElementName = "clmetadata";

        /// <summary>
        /// Subscription data key of the resource's position in the user's list.
        /// </summary>
        internal const string DisplayOrderKey = "position";

        /// <summary>
        /// Subscription data key of the playlists the resource is in.
        /// </summary>
        internal const string PlaylistKey = "playlist";

        /// <summary>
        /// Keyword of a resource whose subscription goes through an interactive workflow.
        /// </summary>
        private const string WorkflowSubscriptionKeyword = "WFS";

        /// <summary>
        /// Keyword of a workflow that completes without the user.
        /// </summary>
        private const string WorkflowImmediateKeyword = "WFI";

        /// <summary>
        /// Returns null for a resource without an id, which the caller drops. Version-1 replies
        /// arrive already converted to the version-2 shape, so isV1Request changes nothing here.
        /// The launch metadata (a clmetadata child of xmlClLaunchMetadata) gives the lease
        /// settings.
        /// </summary>
        public static Resource ToResource(ResourceDto resourceDto, bool isV1Request, XmlElement xmlClLaunchMetadata)
        {
            if (string.IsNullOrEmpty(resourceDto.Id))
            {
                Tracer.DServices.Error("Dropping resource \"{0}\": it has no id", resourceDto.Title);
                return null;
            }

            var keywords = resourceDto.Keywords ?? new List<string>();
            var resource = new Resource
            {
                IdWithinFarm = resourceDto.Id,
                ResourceUrl = ToUri(resourceDto.Link),
                FriendlyName = resourceDto.Title,
                Description = resourceDto.Summary,
                ContentAddress = resourceDto.ContentLocation,
                ResourceType = ParseEnum(resourceDto.ResourceType, ResourceType.None),
                ClientTypes = ToClientTypes(resourceDto.ClientTypes),
                BaseImageUrl = ToImageUri(resourceDto.Image),
                IconUrl = ToImageUri(resourceDto.Icon),
                IcaLaunchUrl = ToUri(resourceDto.LaunchIca),
                RadeLaunchUrl = ToUri(resourceDto.LaunchRade),
                RecordLaunchUrl = ToUri(resourceDto.RecordLaunch),
                SubscriptionUrl = ToUri(resourceDto.SubscriptionActions),
                RadeLicenseType = ParseEnum(resourceDto.Rade?.LicenseType, RadeLicenseType.None),
                RadeOfflineMode = ParseEnum(resourceDto.Rade?.OfflineMode, RadeOfflineMode.None),
                Keywords = string.Join(" ", keywords),
                WorkflowTypes = ToWorkflowTypes(keywords),
            };

            resource.ServerState = ServerSubscriptionStateConverter.FromDto(resourceDto.SubscriptionStatus, resource.WorkflowTypes);
            ReadSubscriptionData(resource, resourceDto.SubscriptionData ?? new List<SubscriptionPropertyDto>());

            // A resource just read from the store starts with this machine agreeing with the store.
            resource.State = resource.ServerState.IsSubscribed() ? SubscriptionState.Subscribed : SubscriptionState.NotSubscribed;
            resource.Playlists = resource.ServerPlaylists.ToList();

            ReadClLaunchMetadata(resource, xmlClLaunchMetadata?[ClLaunchMetadataElementName]);
            return resource;
        }

        private static void ReadSubscriptionData(Resource resource, List<SubscriptionPropertyDto> subscriptionData)
        {
            foreach (var property in subscriptionData)
            {
                var values = property.Values ?? new List<string>();
                if (property.PropertyKey == DisplayOrderKey && values.Count > 0 && int.TryParse(values[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var position))
                {
                    resource.ServerSideDisplayOrder = position;
                }
                else if (property.PropertyKey == PlaylistKey)
                {
                    resource.ServerPlaylists = values.ToList();
                }
            }
        }

        /// <summary>
        /// Reads resourcekey, launchpreference, leasesupported, leasetype and leaseversion; a
        /// missing element leaves the default.
        /// </summary>
        private static void ReadClLaunchMetadata(Resource resource, XmlElement clLaunchMetadata)
        {
            if (clLaunchMetadata == null)
            {
                return;
            }

            resource.ResourceKey = clLaunchMetadata["resourcekey"]?.InnerText;
            resource.LaunchPreference = clLaunchMetadata["launchpreference"]?.InnerText;
            resource.LeaseSupported = bool.TryParse(clLaunchMetadata["leasesupported"]?.InnerText, out var leaseSupported) && leaseSupported;
            resource.LeaseType = clLaunchMetadata["leasetype"]?.InnerText;
            if (double.TryParse(clLaunchMetadata["leaseversion"]?.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out var leaseVersion))
            {
                resource.LeaseVersion = leaseVersion;
            }
        }

        /// <summary>
        /// Interactive when the keywords ask for a subscription workflow that does not complete by
        /// itself.
        /// </summary>
        private static WorkflowTypes ToWorkflowTypes(List<string> keywords)
        {
            var hasWfs = keywords.Any(k => string.Equals(k, WorkflowSubscriptionKeyword, StringComparison.OrdinalIgnoreCase));
            var hasWfi = keywords.Any(k => string.Equals(k, WorkflowImmediateKeyword, StringComparison.OrdinalIgnoreCase));
            return hasWfs && !hasWfi ? WorkflowTypes.Interactive : WorkflowTypes.NoneOrImmediate;
        }

        /// <summary>
        /// Unknown client type names are left out.
        /// </summary>
        private static ClientTypes ToClientTypes(List<string> clientTypes)
        {
            var result = ClientTypes.None;
            foreach (var clientType in clientTypes ?? new List<string>())
            {
                result |= ParseEnum(clientType, ClientTypes.None);
            }
            return result;
        }

        /// <summary>
        /// Names are matched ignoring case; a missing or unknown name gives the default.
        /// </summary>
        private static T ParseEnum<T>(string text, T defaultValue) where T : struct
        {
            return Enum.TryParse(text, true, out T value) && Enum.IsDefined(typeof(T), value) ? value : defaultValue;
        }

        private static Uri ToUri(LinkDto link)
        {
            return Uri.TryCreate(link?.Url, UriKind.Absolute, out var uri) ? uri : null;
        }

        private static ImageUri ToImageUri(LinkDto link)
        {
            return ImageUri.TryCreate(link?.Url, out var imageUri) ? imageUri : null;
        }
    }
}
