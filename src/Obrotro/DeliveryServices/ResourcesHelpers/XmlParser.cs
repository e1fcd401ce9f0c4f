using System.IO;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.ResourcesHelpers
{
    /// <summary>
    /// Reads a document into a T with XmlSerializer. One serializer per T is built once and shared.
    /// </summary>
    public static class XmlParser<T>
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));

        /// <summary>
        /// Throws InvalidOperationException when the document is not a T.
        /// </summary>
        public static T Parse(Stream stream)
        {
            return (T)Serializer.Deserialize(stream);
        }
    }
}
