using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters
{
    /// <summary>
    /// Body of a session enumeration request. Disconnected sessions always come back; active ones only
    /// when IncludeActiveSessions is true.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "sessionparams", Namespace = ResourcesNamespaces.SessionParameters)]
    public class SessionParametersDto
    {
        [XmlElement("clientName")]
        public string ClientName { get; set; }

        [XmlElement("deviceId")]
        public string DeviceId { get; set; }

        [XmlElement("includeActiveSessions")]
        public bool IncludeActiveSessions { get; set; }
    }
}
