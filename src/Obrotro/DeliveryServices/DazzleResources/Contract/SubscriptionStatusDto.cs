using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.DazzleResources.Contract
{
    /// <summary>
    /// Subscription state of one resource as the store reports it, in a subscription result and in
    /// a resource's subscriptionstatus element.
    /// </summary>
    [Serializable]
    public enum SubscriptionStatusDto
    {
        [XmlEnum("unknown")]
        Unknown,

        [XmlEnum("notsubscribed")]
        NotSubscribed,

        [XmlEnum("subscribed")]
        Subscribed,

        [XmlEnum("subscribing")]
        Subscribing,

        [XmlEnum("unsubscribing")]
        Unsubscribing,

        [XmlEnum("notsubscribableondevice")]
        NotSubscribableOnDevice,

        [XmlEnum("requiresforcedunsubscribe")]
        RequiresForcedUnsubscribe
    }
}
