using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// The version-2 resources document: every resource of the store and how complete the list is.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "resources", Namespace = ResourcesNamespaces.Resources)]
    public class ResourcesDto
    {
        /// <summary>
        /// Kept as text because a converted version-1 feed writes the attribute even when the feed
        /// had none, so it can be empty.
        /// </summary>
        [XmlAttribute("enumeration")]
        public string Enumeration { get; set; }

        [XmlElement("resource")]
        public List<ResourceDto> Resources { get; set; }

        /// <summary>
        /// Reads the enumeration attribute ignoring case; a missing, empty or unknown value gives null.
        /// </summary>
        public EnumerationResultTypeDto? GetEnumerationResultType()
        {
            foreach (EnumerationResultTypeDto resultType in Enum.GetValues(typeof(EnumerationResultTypeDto)))
            {
                if (string.Equals(Enumeration, resultType.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return resultType;
                }
            }
            return null;
        }
    }
}
