using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// Parameters of a machine power off request, serialized as its body. None are sent yet, so
    /// the type has no members.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "machinepoweroffparams", Namespace = ResourcesNamespaces.MachinePowerOff)]
    public class MachinePowerOffParametersDto
    {
    }
}
