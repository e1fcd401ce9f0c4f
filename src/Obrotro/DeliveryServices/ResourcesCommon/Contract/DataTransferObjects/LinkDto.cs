using System;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// An element whose url child is the address of one of the resource's services (link, image,
    /// icon, launchica, launchrade, recordlaunch, subscriptionactions).
    /// </summary>
    [Serializable]
    public class LinkDto
    {
        /// <summary>
        /// The url child is in the resources namespace even under the subscriptions-namespace
        /// subscriptionactions element.
        /// </summary>
        [XmlElement("url", Namespace = ResourcesNamespaces.Resources)]
        public string Url { get; set; }
    }
}
