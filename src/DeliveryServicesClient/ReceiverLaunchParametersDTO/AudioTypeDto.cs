using System;
using System.Xml.Serialization;

namespace DeliveryServicesClient.ReceiverLaunchParametersDTO
{
    /// <summary>
    /// Defines valid values for the Audio group parameter
    /// </summary>
    [Serializable]
    public enum AudioTypeDto
    {
        /// <summary>
        /// Audio is not required
        /// </summary>
        [XmlEnum("off")]
        Off = 0,
       
        /// <summary>
        /// Low quality audio is required
        /// </summary>
        [XmlEnum("low")]
        Low = 1,

        /// <summary>
        /// Medium grade audio quality is required
        /// </summary>
        [XmlEnum("medium")]
        Medium = 2,

        /// <summary>
        /// High quality is required
        /// </summary>
        [XmlEnum("high")]
        High = 3
    }
}
