using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// Reply to an ICA or RADE launch request: the outcome in the status attribute and the launch
    /// file, retry or error in the result element.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "launchresult", Namespace = ResourcesNamespaces.Launch)]
    [XmlType(Namespace = ResourcesNamespaces.Launch)]
    public class LaunchResultDto
    {
        [Serializable]
        public enum LaunchStatus
        {
            [XmlEnum("success")]
            Success,

            [XmlEnum("retry")]
            Retry,

            [XmlEnum("failure")]
            Failure
        }

        [XmlAttribute("status")]
        public LaunchStatus Status { get; set; }

        [XmlElement("result")]
        public LaunchResultDetailDto ResultDetail { get; set; }
    }
}
