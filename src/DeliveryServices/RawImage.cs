/*
 * Pairs downloaded image bytes with a typed format, using one dictionary in RawImageFormatMapping
 * to translate between content types and RawImageFormat values in both directions. The RawImage
 * constructor throws ArgumentException for an unmapped content type, so callers can check Accepts
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// This class represents raw image data that has been downloaded from a Obrotro StoreFront server or websource.
    /// </summary>
    public class RawImage
    {
        /// <summary>
        /// The array is stored as passed, without a copy.
        /// </summary>
        public readonly byte[] Bytes;

        public readonly RawImageFormat Format;

        public RawImage(byte[] content, ContentType contentType)
        {
            Bytes = content;
            Format = RawImageFormatMapping.ToRawFormat(contentType);
        }

        /// <summary>
        /// Is image format accepted as a RawImage format
        /// </summary>
        /// <param name="type">A content type</param>
        /// <returns></returns>
        public static bool Accepts(ContentType type)
        {
            return RawImageFormatMapping.IsKnownType(type);
        }
    }


    /// <summary>
    ///  Convert back and forth between mime type "StringRep" and typesafe enum represenation.
    /// </summary>
    public static class RawImageFormatMapping
    {
        /// <summary>
        /// Both Bmp and XBmp map to RawImageFormat.Bmp, so the map is not one-to-one and a reverse
        /// lookup has to pick one key.
        /// </summary>
        private static readonly Dictionary<ContentType, RawImageFormat> typeMap = new Dictionary<ContentType, RawImageFormat>()
                                            {
                                                {ContentType.Png, RawImageFormat.Png},
                                                {ContentType.Gif, RawImageFormat.Gif},
                                                {ContentType.Jpg, RawImageFormat.Jpg},
                                                {ContentType.Tiff, RawImageFormat.Tiff},
                                                {ContentType.Bmp, RawImageFormat.Bmp},
                                                {ContentType.XBmp, RawImageFormat.Bmp}
                                            };

        public static bool IsKnownType(ContentType contentType)
        {
            return typeMap.ContainsKey(contentType);
        }

        public static bool IsKnownType(RawImageFormat imageFormat)
        {
            // Searching values rather than keys means this check scans the entries one by one.
            return typeMap.ContainsValue(imageFormat);
        }

        public static RawImageFormat ToRawFormat(ContentType contentType)
        {
            if (!IsKnownType(contentType))
                throw new ArgumentException("Unknown image content type " + contentType);
            return typeMap[contentType];
        }

        public static ContentType ToContentType(RawImageFormat imageFormat)
        {
            if (!IsKnownType(imageFormat))
                throw new ArgumentException("Unknown image format " + imageFormat);
            // Returns the first key the enumeration yields for the format; Gif gives
            // ContentType.Gif, while Bmp has two candidate keys, Bmp and XBmp.
            return typeMap.Where(kvp => kvp.Value == imageFormat).Select(kvp => kvp.Key).First();
        }
    }
}
