using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Dazzle.BaseClassLibrary.Xml.Serialization
{
    /// <summary>
    /// XmlSerializer between objects and the XML text or bytes of a request or response.
    /// </summary>
    public static class XmlSerializerEx
    {
        /// <summary>
        /// Serializes obj, declaring the given encoding; the text is what encoding decodes from the
        /// written bytes, so a byte order mark appears only if the encoding emits one.
        /// </summary>
        public static string Serialize(object obj, Encoding encoding)
        {
            using (var buffer = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(buffer, new XmlWriterSettings { Encoding = encoding }))
                {
                    new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                }
                return encoding.GetString(buffer.ToArray());
            }
        }

        /// <summary>
        /// Returns default(T) when content is null or empty or its root element is not one T reads;
        /// throws when it is not well-formed XML or does not fit T.
        /// </summary>
        public static T Deserialize<T>(byte[] content)
        {
            if (content == null || content.Length == 0)
            {
                return default;
            }
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = XmlReader.Create(new MemoryStream(content)))
            {
                if (!serializer.CanDeserialize(reader))
                {
                    return default;
                }
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// As Deserialize, but empty content or a root element T does not read throws too, naming
        /// what was found.
        /// </summary>
        public static T DeserializeEx<T>(byte[] content)
        {
            if (content == null || content.Length == 0)
            {
                throw new InvalidOperationException("No content to deserialize as " + typeof(T).Name);
            }
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = XmlReader.Create(new MemoryStream(content)))
            {
                if (!serializer.CanDeserialize(reader))
                {
                    reader.MoveToContent();
                    throw new InvalidOperationException(string.Format("Root element {{{0}}}{1} cannot be deserialized as {2}",
                        reader.NamespaceURI, reader.LocalName, typeof(T).Name));
                }
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
