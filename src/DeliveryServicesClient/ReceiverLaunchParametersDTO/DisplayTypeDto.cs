using System;
using System.Xml.Serialization;

namespace DeliveryServicesClient.ReceiverLaunchParametersDTO
{
    /// <summary>
    /// Defines valid values for the Display group parameter
    /// </summary>
    [Serializable]
    public enum DisplayTypeDto
    {
        /// <summary>
        /// Seamless, i.e. only an application window will be displayed - no desktop
        /// </summary>
        [XmlEnum("seamless")]
        Seamless = 1,

        /// <summary>
        /// Size window as percentage
        /// </summary>
        [XmlEnum("percent")]
        Percent = 2,

        /// <summary>
        /// Size window exactly
        /// </summary>
        [XmlEnum("absolute")]
        Absolute = 3,

        /// <summary>
        /// Fullscreen, meaning full width and height of desktop
        /// </summary>
        [XmlEnum("fullscreen")]
        Fullscreen = 4,
    }
}
