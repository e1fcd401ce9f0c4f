using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Obrotro.DeliveryServices.DazzleResources.Contract;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// One resource property: the propertyId attribute and its values, which are in the subscriptions
    /// namespace as the version-1 stylesheet writes them.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ResourcesNamespaces.Resources)]
    public class ResourcePropertyDto
    {
        [XmlAttribute("propertyId")]
        public string PropertyId { get; set; }

        [XmlElement("value", Namespace = SubscriptionNamespaces.Subscriptions)]
        public List<string> Values { get; set; }
    }
}
