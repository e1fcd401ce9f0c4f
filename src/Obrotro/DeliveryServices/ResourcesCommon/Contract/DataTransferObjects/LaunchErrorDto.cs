using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// Why a launch failed. The more specific extendedId child is read from the document by
    /// IcaFileResponse, not through this DTO.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ResourcesNamespaces.Launch)]
    public class LaunchErrorDto
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
    }
}
