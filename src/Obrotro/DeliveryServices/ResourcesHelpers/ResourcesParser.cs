using System.IO;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;

namespace Obrotro.DeliveryServices.ResourcesHelpers
{
    /// <summary>
    /// Reads a version-2 resources document.
    /// </summary>
    public static class ResourcesParser
    {
        /// <summary>
        /// XmlSerializer creates the Resources list itself, so it is empty, not null, when the
        /// document holds no resource.
        /// </summary>
        public static ResourcesDto ParseResources(Stream stream)
        {
            return XmlParser<ResourcesDto>.Parse(stream);
        }
    }
}
