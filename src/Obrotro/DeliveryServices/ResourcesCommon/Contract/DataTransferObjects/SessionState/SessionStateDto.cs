using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState
{
    /// <summary>
    /// Reply to a session enumeration: the user's sessions the request asked for.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "sessionstate", Namespace = ResourcesNamespaces.SessionState)]
    [XmlType(Namespace = ResourcesNamespaces.SessionState)]
    public class SessionStateDto
    {
        [XmlArray("sessions")]
        [XmlArrayItem("session")]
        public List<SessionDto> Sessions { get; set; }
    }
}
