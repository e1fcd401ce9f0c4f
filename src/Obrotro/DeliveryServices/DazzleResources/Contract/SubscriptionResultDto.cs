using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.DazzleResources.Contract
{
    /// <summary>
    /// Reply to a subscription update: the resulting status and the stored subscription data.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "subscriptionResult", Namespace = SubscriptionNamespaces.Subscriptions)]
    public class SubscriptionResultDto
    {
        [XmlElement("status")]
        public SubscriptionStatusDto Status { get; set; }

        [XmlArray("data")]
        [XmlArrayItem("property")]
        public List<SubscriptionPropertyDto> Properties { get; set; }
    }
}
