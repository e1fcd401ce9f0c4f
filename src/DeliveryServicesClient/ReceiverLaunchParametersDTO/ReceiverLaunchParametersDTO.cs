/*
 * Defines the XML form of receiver launch parameters for XmlSerializer. Every optional property is
 * nullable or a reference type and is paired with an XmlIgnore'd "Specified" property, which the
 * serializer checks when writing. As a result, null values are left out entirely instead of being
 * written as empty or nil elements. The Order values fix the sequence of child elements under the
 * launchparams root.
 */
using System;
using System.Xml.Serialization;

namespace DeliveryServicesClient.ReceiverLaunchParametersDTO
{
    /// <summary>
    /// XmlRoot places the root element in the namespace built below, so a document must use that
    /// namespace to match this type.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = ROOT_ELEMENT, Namespace = LAUNCH_PARAMETERS_NAMESPACE)]
    public class ReceiverLaunchParametersDto : IClientParameters
    {
        /// <summary>
        /// Built from ROOT_ELEMENT, so the namespace always ends in the root element name; a const
        /// may refer to one declared after it.
        /// </summary>
        internal const string LAUNCH_PARAMETERS_NAMESPACE = "http://obrotro.com/delivery-services/1-0/" + ROOT_ELEMENT;
        internal const string ROOT_ELEMENT = "launchparams";

        [XmlElement(ElementName = "deviceId", Order = 1)]
        public string DeviceId { get; set; }

        /// <summary>
        /// Only null counts as absent: an empty string is still written as an empty deviceId
        /// element.
        /// </summary>
        [XmlIgnore]
        public bool DeviceIdSpecified => DeviceId != null;

        [XmlElement(ElementName = "clientName", Order = 2)]
        public string ClientName { get; set; }

        [XmlIgnore]
        public bool ClientNameSpecified => ClientName != null;

        [XmlElement(ElementName = "clientAddress", Order = 3)]
        public string ClientAddress { get; set; }

        [XmlIgnore]
        public bool ClientAddressSpecified => ClientAddress != null;

        /// <summary>
        /// The enum is nullable so that "not set" differs from the enum's first value; without
        /// AudioTypeSpecified a null would serialize as a nil element.
        /// </summary>
        [XmlElement(ElementName = "audio", Order = 4)]
        public AudioTypeDto? AudioType { get; set; }

        [XmlIgnore]
        public bool AudioTypeSpecified => AudioType != null;

        [XmlElement(ElementName = "colorDepth", Order = 5)]
        public ColorDepthTypeDto? ColorDepth { get; set; }

        [XmlIgnore]
        public bool ColorDepthSpecified => ColorDepth != null;

        [XmlElement(ElementName = "display", Order = 6)]
        public DisplayTypeDto? Display { get; set; }

        [XmlIgnore]
        public bool DisplaySpecified => Display != null;

        /// <summary>
        /// No range is enforced here, so any int, including 0 or values above 100, is written as
        /// given.
        /// </summary>
        [XmlElement(ElementName = "displayPercent", Order = 7)]
        public int? DisplayPercent { get; set; }

        [XmlIgnore]
        public bool DisplayPercentSpecified => DisplayPercent != null;

        /// <summary>
        /// When set, this becomes a displayAbsolute element holding width and height children.
        /// </summary>
        [XmlElement(ElementName = "displayAbsolute", Order = 8)]
        public Size2DDto DisplayAbsolute { get; set; }

        [XmlIgnore]
        public bool DisplayAbsoluteSpecified => DisplayAbsolute != null;

        [XmlElement(ElementName = "transparentKeyPassthrough", Order = 9)]
        public TransparentKeyTypeDto? TransparentKeyPassthrough { get; set; }

        [XmlIgnore]
        public bool TransparentKeyPassthroughSpecified => TransparentKeyPassthrough != null;

        /// <summary>
        /// The nullable bools carry three states: true and false are both written, and only null
        /// omits the element.
        /// </summary>
        [XmlElement(ElementName = "specialFolderRedirection", Order = 10)]
        public bool? SpecialFolderRedirection { get; set; }

        [XmlIgnore]
        public bool SpecialFolderRedirectionSpecified => SpecialFolderRedirection != null;

        [XmlElement(ElementName = "clearTypeRemoting", Order = 11)]
        public bool? ClearTypeRemoting { get; set; }

        [XmlIgnore]
        public bool ClearTypeRemotingSpecified => ClearTypeRemoting != null;

        [XmlElement(ElementName = "virtualComPort", Order = 12)]
        public bool? VirtualComPort { get; set; }

        [XmlIgnore]
        public bool VirtualComPortSpecified => VirtualComPort != null;

        [XmlElement(ElementName = "comPortMapping", Order = 13)]
        public bool? ComPortMapping { get; set; }

        [XmlIgnore]
        public bool ComPortMappingSpecified => ComPortMapping != null;

        [XmlElement(ElementName = "clientPrinter", Order = 14)]
        public bool? ClientPrinter { get; set; }

        [XmlIgnore]
        public bool ClientPrinterSpecified => ClientPrinter != null;

        [XmlElement(ElementName = "showDesktopViewer", Order = 15)]
        public bool? ShowDesktopViewer { get; set; }

        [XmlIgnore]
        public bool ShowDesktopViewerSpecified => ShowDesktopViewer != null;

        [XmlElement(ElementName = "launcher", Order = 16)]
        public string Launcher { get; set; }

        [XmlIgnore]
        public bool LauncherSpecified => Launcher != null;

        [XmlElement(ElementName = "title", Order = 17)]
        public string Title { get; set; }

        [XmlIgnore]
        public bool TitleSpecified => Title != null;

        [XmlElement(ElementName = "template", Order = 18)]
        public string Template { get; set; }

        [XmlIgnore]
        public bool TemplateSpecified => Template != null;

        [XmlElement(ElementName = "createFileFetchTicket", Order = 19)]
        public bool? CreateFileFetchTicket { get; set; }

        [XmlIgnore]
        public bool CreateFileFetchTicketSpecified => CreateFileFetchTicket != null;

        /// <summary>
        /// Held as a long, so the value is written as a whole number without any conversion.
        /// </summary>
        [XmlElement(ElementName = "startSCD", Order = 20)]
        public long? StartScd { get; set; }

        [XmlIgnore]
        public bool StartScdSpecified => StartScd != null;

        [XmlElement(ElementName = "startIFDCD", Order = 21)]
        public string StartIfdcd { get; set; }

        [XmlIgnore]
        public bool StartIfdcdSpecified => StartIfdcd != null;

        [XmlElement(ElementName = "shareFileData", Order = 22)]
        public string ShareFileData { get; set; }

        [XmlIgnore]
        public bool ShareFileDataSpecified => ShareFileData != null;

        [XmlElement(ElementName = "launchCancellationToken", Order = 23)]
        public string LaunchCancellationToken { get; set; }

        [XmlIgnore]
        public bool LaunchCancellationTokenSpecified => LaunchCancellationToken != null;
    }

    /// <summary>
    /// Width and Height are plain ints with no Specified partner, so both are always written, as 0
    /// when never assigned.
    /// </summary>
    [Serializable]
    public class Size2DDto
    {
        [XmlElement("width", Order = 1)]
        public int Width { get; set; }

        [XmlElement("height", Order = 2)]
        public int Height { get; set; }
    }
}
