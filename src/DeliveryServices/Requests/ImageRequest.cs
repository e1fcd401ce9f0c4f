using System;
using Dazzle.BaseClassLibrary;
using System.Collections.Generic;
using System.Linq;


namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{

    /// <summary>
    /// Request to retrieve an image for a published resource.
    /// </summary>
    public class ImageRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new request.
        /// </summary>
        /// <param name="baseUri">Base image URI.</param>
        /// <param name="pixelDimensions">Pixel dimensions of the image to request.</param>
        /// <param name="imageFormats">Image formats that are accepted.</param>
        public ImageRequest(Uri baseUri, int pixelDimensions, IEnumerable<RawImageFormat> imageFormats)
        {
            // The pixel size is added as a path segment before the query, so with 32 the URI ends
            // in ".../32?clientName=PC".
            Uri = UriEx.AddPath(UriEx.AddPath(baseUri, pixelDimensions.ToString()), "?clientName=" + System.Environment.MachineName);

            // The formats are evaluated lazily into the Accept value; each RawImageFormat maps to
            // one content type.
            IEnumerable<ContentType> contentTypes = imageFormats.Select(i=> RawImageFormatMapping.ToContentType(i));
            Accept = new AcceptHeaderValue(contentTypes);
        }

        #endregion

        #region ToString

        /// <summary>
        /// Returns a simple string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            return "Get image (" + Uri + ")";
        }

        #endregion
    }
}
