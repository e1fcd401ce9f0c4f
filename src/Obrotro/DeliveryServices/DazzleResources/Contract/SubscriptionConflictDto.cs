using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.DazzleResources.Contract
{
    /// <summary>
    /// Reply to a subscription update the store refused: why, and the subscription data it holds.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "subscriptionConflict", Namespace = SubscriptionNamespaces.Subscriptions)]
    public class SubscriptionConflictDto
    {
        [XmlElement("reason")]
        public string Reason { get; set; }

        [XmlArray("data")]
        [XmlArrayItem("property")]
        public List<SubscriptionPropertyDto> Properties { get; set; }
    }
}
