using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.DazzleResources.Contract
{
    /// <summary>
    /// One subscription property: a key attribute and any number of value elements.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = SubscriptionNamespaces.Subscriptions)]
    public class SubscriptionPropertyDto
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor.
        /// </summary>
        public SubscriptionPropertyDto()
        {
        }

        public SubscriptionPropertyDto(string propertyKey, List<string> values)
        {
            PropertyKey = propertyKey;
            Values = values;
        }

        [XmlAttribute("key")]
        public string PropertyKey { get; set; }

        [XmlElement("value")]
        public List<string> Values { get; set; }
    }
}
