using System;
using System.Xml.Serialization;

namespace DeliveryServicesClient.ReceiverLaunchParametersDTO
{
    /// <summary>
    /// Defines valid values for the TransparentKeyPassthrough group parameter
    /// </summary>
    [Serializable]
    public enum TransparentKeyTypeDto
    {
        /// <summary>
        /// Transparent key passthrough is handled locally
        /// </summary>
        [XmlEnum("local")]
        Local = 1,

        /// <summary>
        /// Transparent key passthrough is handled remotely - in other words, by the server hosting the resource
        /// </summary>
        [XmlEnum("remote")]
        Remote = 2,

        /// <summary>
        /// Transparent key passthrough only applies when the rendering window has fullscreen focus
        /// </summary>
        [XmlEnum("fullscreenonly")]
        FullscreenOnly = 3
    }
}
