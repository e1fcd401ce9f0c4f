using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.DazzleResources.Contract
{
    /// <summary>
    /// Body of a subscription update request. The data element is always written, empty when there
    /// are no properties.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "subscriptionupdate", Namespace = SubscriptionNamespaces.Subscriptions)]
    public class SubscriptionUpdateDto
    {
        [XmlAttribute("updateType")]
        public SubscriptionUpdateTypeDto UpdateType { get; set; }

        [XmlElement("clientname")]
        public string ClientName { get; set; }

        [XmlElement("clientaddress")]
        public string ClientAddress { get; set; }

        [XmlArray("data")]
        [XmlArrayItem("property")]
        public List<SubscriptionPropertyDto> Properties { get; set; }
    }
}
