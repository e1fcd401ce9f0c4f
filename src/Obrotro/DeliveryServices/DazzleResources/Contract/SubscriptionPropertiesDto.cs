using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.DazzleResources.Contract
{
    /// <summary>
    /// The subscription data element: the list of subscription properties.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "data", Namespace = SubscriptionNamespaces.Subscriptions)]
    public class SubscriptionPropertiesDto
    {
        [XmlElement("property")]
        public List<SubscriptionPropertyDto> Properties { get; set; }
    }
}
