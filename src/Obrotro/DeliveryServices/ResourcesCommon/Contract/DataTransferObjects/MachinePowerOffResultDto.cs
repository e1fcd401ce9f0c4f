using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// Reply to a machine power off request: the outcome and, on failure, the error id.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "machinePowerOffResult", Namespace = ResourcesNamespaces.MachinePowerOff)]
    [XmlType(Namespace = ResourcesNamespaces.MachinePowerOff)]
    public class MachinePowerOffResultDto
    {
        [Serializable]
        public enum MachinePowerOffStatus
        {
            [XmlEnum("success")]
            Success,

            [XmlEnum("failed")]
            Failed
        }

        [XmlAttribute("status")]
        public MachinePowerOffStatus Status { get; set; }

        [XmlElement("errorId")]
        public string ErrorId { get; set; }
    }
}
