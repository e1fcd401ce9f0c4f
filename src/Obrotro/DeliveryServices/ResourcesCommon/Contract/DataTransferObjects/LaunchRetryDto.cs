using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// When and where to ask again for a launch the store is still preparing.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ResourcesNamespaces.Launch)]
    public class LaunchRetryDto
    {
        /// <summary>
        /// Seconds to wait before retrying.
        /// </summary>
        [XmlAttribute("after")]
        public int After { get; set; }

        [XmlAttribute("url")]
        public string Url { get; set; }

        [XmlAttribute("reason")]
        public string Reason { get; set; }
    }
}
