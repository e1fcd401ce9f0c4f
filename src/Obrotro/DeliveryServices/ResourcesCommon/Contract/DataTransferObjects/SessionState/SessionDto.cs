using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState
{
    /// <summary>
    /// One session of the user: which resource it runs, whether it is active or disconnected, and
    /// the launch URL that reconnects to it.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ResourcesNamespaces.SessionState)]
    public class SessionDto
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("resourceId")]
        public string ResourceId { get; set; }

        [XmlElement("state")]
        public string State { get; set; }

        [XmlElement("launchUrl")]
        public string LaunchUrl { get; set; }
    }
}
