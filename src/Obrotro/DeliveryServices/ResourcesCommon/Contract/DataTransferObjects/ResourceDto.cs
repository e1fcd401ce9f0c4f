using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Obrotro.DeliveryServices.DazzleResources.Contract;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// One resource of the version-2 resources document, also the whole reply to a single-resource
    /// request. Element names are those DeliveryServicesV1Handler's stylesheet writes; the
    /// subscription elements are in the subscriptions namespace. Every member is optional.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "resource", Namespace = ResourcesNamespaces.Resources)]
    [XmlType(Namespace = ResourcesNamespaces.Resources)]
    public class ResourceDto
    {
        [XmlElement("id")]
        public string Id { get; set; }

        /// <summary>
        /// The resource's own URL.
        /// </summary>
        [XmlElement("link")]
        public LinkDto Link { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("summary")]
        public string Summary { get; set; }

        [XmlElement("contentlocation")]
        public string ContentLocation { get; set; }

        [XmlElement("resourcetype")]
        public string ResourceType { get; set; }

        [XmlArray("clienttypes")]
        [XmlArrayItem("clienttype")]
        public List<string> ClientTypes { get; set; }

        /// <summary>
        /// Base URL of the resource's images.
        /// </summary>
        [XmlElement("image")]
        public LinkDto Image { get; set; }

        [XmlElement("icon")]
        public LinkDto Icon { get; set; }

        [XmlElement("launchica")]
        public LinkDto LaunchIca { get; set; }

        [XmlElement("launchrade")]
        public LinkDto LaunchRade { get; set; }

        [XmlElement("recordlaunch")]
        public LinkDto RecordLaunch { get; set; }

        [XmlElement("subscriptionactions", Namespace = SubscriptionNamespaces.Subscriptions)]
        public LinkDto SubscriptionActions { get; set; }

        [XmlElement("rade")]
        public RadeDto Rade { get; set; }

        [XmlArray("keywords")]
        [XmlArrayItem("keyword")]
        public List<string> Keywords { get; set; }

        /// <summary>
        /// Null when the element is missing.
        /// </summary>
        [XmlElement("subscriptionstatus", Namespace = SubscriptionNamespaces.Subscriptions)]
        public SubscriptionStatusDto? SubscriptionStatus { get; set; }

        [XmlArray("subscriptiondata", Namespace = SubscriptionNamespaces.Subscriptions)]
        [XmlArrayItem("property", Namespace = SubscriptionNamespaces.Subscriptions)]
        public List<SubscriptionPropertyDto> SubscriptionData { get; set; }
    }
}
