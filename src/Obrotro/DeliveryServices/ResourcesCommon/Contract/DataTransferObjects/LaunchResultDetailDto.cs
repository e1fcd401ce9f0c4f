using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// The result element of a launch reply; which child is present follows the launch status.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ResourcesNamespaces.Launch)]
    public class LaunchResultDetailDto
    {
        /// <summary>
        /// Text of the ICA file, on an ICA launch success.
        /// </summary>
        [XmlElement("ica")]
        public string Ica { get; set; }

        /// <summary>
        /// Text of the RADE file, on a RADE launch success.
        /// </summary>
        [XmlElement("rade")]
        public string Rade { get; set; }

        [XmlElement("retry")]
        public LaunchRetryDto Retry { get; set; }

        [XmlElement("error")]
        public LaunchErrorDto Error { get; set; }
    }
}
