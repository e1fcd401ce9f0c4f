using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.DazzleResources.Contract
{
    /// <summary>
    /// What a subscription update asks for; written as the updateType attribute.
    /// </summary>
    [Serializable]
    public enum SubscriptionUpdateTypeDto
    {
        [XmlEnum("add")]
        Add,

        [XmlEnum("delete")]
        Delete,

        [XmlEnum("modify")]
        Modify
    }
}
