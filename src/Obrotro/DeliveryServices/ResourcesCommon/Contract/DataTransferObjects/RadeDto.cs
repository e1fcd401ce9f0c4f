using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// RADE settings of a resource, as text.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ResourcesNamespaces.Resources)]
    public class RadeDto
    {
        [XmlElement("licenseType")]
        public string LicenseType { get; set; }

        [XmlElement("offlineMode")]
        public string OfflineMode { get; set; }
    }
}
