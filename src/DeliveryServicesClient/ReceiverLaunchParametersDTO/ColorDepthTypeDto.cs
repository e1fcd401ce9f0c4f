using System;
using System.Xml.Serialization;

namespace DeliveryServicesClient.ReceiverLaunchParametersDTO
{
    /// <summary>
    /// Defines valid values for the ColorDepth group parameter
    /// </summary>
    
    [Serializable]
    public enum ColorDepthTypeDto
    {
        /// <summary>
        /// 16 colors
        /// </summary>
        [XmlEnum("16")]
        Colors16 = 1,

        /// <summary>
        /// 256 colors
        /// </summary>
        [XmlEnum("256")]
        Colors256 = 2,

        /// <summary>
        /// High color
        /// </summary>
        [XmlEnum("high")]
        High = 3,

        /// <summary>
        /// 8:8:8bit , 24 or 32 bit true color
        /// </summary>
        [XmlEnum("truecolor")]
        TrueColor = 4
    }
}
