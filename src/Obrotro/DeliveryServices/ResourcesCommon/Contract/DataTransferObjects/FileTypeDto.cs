using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// A file type the resource opens: its name, description and file extensions.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ResourcesNamespaces.Resources)]
    public class FileTypeDto
    {
        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlArray("fileextensions")]
        [XmlArrayItem("fileextension")]
        public List<string> FileExtensions { get; set; }
    }
}
