using System.Collections.Generic;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// A fixed set of value objects, compared by reference, that stand for MIME types; instances
    /// are built only inside this class.
    /// </summary>
    public class ContentType
    {
        /// <summary>
        /// Null for None, Unknown and any created type whose text was null.
        /// </summary>
        private readonly string _value;

        /// <summary>
        /// A collection of all known Content-Types for purposes of conversion.
        /// </summary>
        private static readonly List<ContentType> KnownTypes = new List<ContentType>();
        
        /// <summary>
        /// The Content-Type for a GetResources response
        /// </summary>
        public static readonly ContentType Resources = new ContentType(@"application/vnd.obrotro.resources+xml");

        /// <summary>
        /// The Content-Type for a GetLaunchParams response
        /// </summary>
        public static readonly ContentType LaunchParams = new ContentType(@"application/vnd.obrotro.launchparams+xml");

        /// <summary>
        /// The Content-Type for a Subscribe/Unsubscribe/Reconnect response
        /// </summary>
        public static readonly ContentType SubscriptionResult = new ContentType(@"application/vnd.obrotro.subscriptionresult+xml");

        /// <summary>
        /// The Content-Type for a Subscribe/Unsubscribe/Reconnect response
        /// </summary>
        public static readonly ContentType SubscriptionConflict = new ContentType(@"application/vnd.obrotro.subscriptionconflict+xml");

        /// <summary>
        /// The Content-Type for a subscription update
        /// </summary>
        public static readonly ContentType SubscriptionUpdate = new ContentType(@"application/vnd.obrotro.subscriptionupdate+xml");

        /// <summary>
        /// The Content-Type for a Logon response
        /// </summary>
        public static readonly ContentType SessionParams = new ContentType(@"application/vnd.obrotro.sessionparams+xml");

        /// <summary>
        /// The Content-Type for a Logon response
        /// </summary>
        public static readonly ContentType Endpoints = new ContentType(@"application/vnd.obrotro.endpoints+xml");

        /// <summary>
        /// The Content-Type for a Discovery response.
        /// </summary>
        public static readonly ContentType Discovery = new ContentType(@"application/vnd.obrotro.discovery+xml");

        /// <summary>
        /// The older Content-Type for a Discovery response. Whilst not expected this is provided to be safe.
        /// </summary>
        public static readonly ContentType OldDiscovery = new ContentType(@"application/vnd.obrotro.receiver.configure");

        /// <summary>
        /// The Content-Type for ticket response.
        /// </summary>
        public static readonly ContentType CASTicketResponse = new ContentType(@"application/vnd.obrotro.ticketresponse+xml");

        /// <summary>
        /// The Content-Type for PushEventsService response.
        /// </summary>
        public static readonly ContentType PushEventsServiceResponse = new ContentType("*/*");

        /// <summary>
        /// The Content-Type for LeasingEndpointsService response.
        /// </summary>
        public static readonly ContentType LeasingEndpointsResponse = new ContentType("application/xml");

        /// <summary>
        /// The Content-Type for serviceticket response.
        /// </summary>
        public static readonly ContentType ServiceTicketResponse = new ContentType(@"application/vnd.obrotro.serviceticketsresults+xml");

        /// <summary>
        /// The Content-Type for serviceticket request.
        /// </summary>
        public static readonly ContentType ServiceTicketContentType = new ContentType(@"application/vnd.obrotro.serviceticketsparams+xml");

        /// <summary>
        /// The Content-Type for PNG Image Response.
        /// </summary>
        public static readonly ContentType Png = new ContentType(@"image/png");

        /// <summary>
        /// The Content-Type for GIF Image Response.
        /// </summary>
        public static readonly ContentType Gif = new ContentType(@"image/gif");
        
        /// <summary>
        /// The Content-Type for JPG Image Response.
        /// </summary>
        public static readonly ContentType Jpg = new ContentType(@"image/jpeg");
        
        /// <summary>
        /// The Content-Type for TIFF Image Response.
        /// </summary>
        public static readonly ContentType Tiff = new ContentType(@"image/tiff");
        
        /// <summary>
        /// The Content-Type for BMP Image Response.
        /// </summary>
        public static readonly ContentType Bmp = new ContentType(@"image/bmp");

        /// <summary>
        /// The Content-Type for X-BMP Image Response.
        /// </summary>
        public static readonly ContentType XBmp = new ContentType(@"image/x-bmp");

        /// <summary>
        /// The Content-Type for JSON Response.
        /// </summary>
        public static readonly ContentType Json = new ContentType(@"application/json");

        /// <summary>
        /// The Content-Type for APNG Image Response.
        /// </summary>
        public static readonly ContentType Apng = new ContentType(@"image/apng");

        /// <summary>
        /// The Content-Type for ICO (icon) Image Response.
        /// </summary>
        public static readonly ContentType Ico = new ContentType(@"image/x-icon");

        /// <summary>
        /// The Content-Type for SVG Image Response.
        /// </summary>
        public static readonly ContentType Svg = new ContentType(@"image/svg+xml");

        /// <summary>
        /// The Content-Type for WebP Image Response.
        /// </summary>
        public static readonly ContentType WebP = new ContentType(@"image/webp");
        
        /// <summary>
        /// Constant instance used to indicate that no Content-Type has been determined or provided.
        /// </summary>
        public static readonly ContentType None = new ContentType(null);

        /// <summary>
        /// Constant instance used to indicate that the Content—Type is not known.
        /// </summary>
        public static readonly ContentType Unknown = new ContentType(null);

        /// <summary>
        /// A dictionary containing all acceptable image content-types as defined by <see cref="https://www.iana.org/assignments/media-types/media-types.xhtml#image"/>
        /// </summary>
        private static readonly Dictionary<ContentType, string> imageContentDictionary = new Dictionary<ContentType, string>()
        {
            {Bmp, ".bmp" },
            {Png, ".png" },
            {Tiff, ".tif" },
            {Jpg, ".jpg" },
            {Gif, ".gif" },
            {Apng, ".apng" },
            {Svg, ".svg" },
            {Ico, ".ico" },
            {WebP, ".webp" },
        };

        /// <summary>
        /// Equals is not overridden, so Contains compares references and every new instance is
        /// registered, including None and Unknown.
        /// </summary>
        private ContentType(string value)
        {
            _value = value;
            
            // Static fields run in order and KnownTypes is declared first, so it already exists
            // when each predefined instance registers itself.
            if (!KnownTypes.Contains(this))
            {
                // ConvertAndCreateContentTypeIfAbsent registers every new string here, so the list
                // grows for each unseen type and is never pruned.
                KnownTypes.Add(this);
            }
        }

        public override string ToString()
        {
            // Placeholder text for types with no value.
            return _value ?? @"<no type>";
        }

        /// <summary>
        /// Converts an arbitrary string which is a known Content-Type to its identical ContentType instance.
        /// If there is no known ContentType for the provided type, returns ContentType.Unknown instance.
        /// </summary>
        /// <param name="type">The type to Convert.</param>
        /// <returns>A ContentType instance.</returns>
        public static ContentType Convert(string type)
        {
            // Null maps to None, never to Unknown, even though both hold a null value.
            if (type == null)
            {
                return None;
            }
            // Linear, case-sensitive, ordinal search in registration order; the first instance
            // with equal text wins.
            foreach (ContentType knownType in KnownTypes)
            {
                // Unknown and None both print "<no type>", so the text "<no type>" resolves to
                // whichever of them registered first, here None.
                if (knownType.ToString().Equals(type))
                {
                    return knownType;
                }
            }
            // Unknown means the text matched no registered type.
            return Unknown;
        }

        /// <summary>
        /// Converts an arbitrary string to the matching ContentType from a list of known types or if
        /// it is not in the list then creates a new ContentType using it.
        /// </summary>
        public static ContentType ConvertAndCreateContentTypeIfAbsent(string type)
        {
            // A null type comes back as None and is returned unchanged, so no instance is created
            // for null.
            var convertedType = Convert(type);
            
            // Equals is reference equality, so this is true only for the Unknown instance itself.
            if (convertedType.Equals(Unknown))
            {
                // The new instance registers itself in the constructor, so a later Convert of the
                // same text returns it.
                return new ContentType(type);
            }
            
            return convertedType;
        }

        /// <summary>
        /// Converts a content type to a corresponding file type
        /// </summary>
        public static string GetImageFileType(ContentType contentType)
        {
            var fileType = string.Empty;
            // Lookup is by reference, so only the predefined image instances match; XBmp and any
            // created type give null.
            imageContentDictionary.TryGetValue(contentType, out fileType);
            // Returns null, not the empty string, when there is no match, because TryGetValue
            // overwrites the initial value.
            return fileType;
        }
    }
}
