/*
 * A URI whose second-to-last path segment is read as an image thumbprint. Create throws when there
 * are fewer than two segments; TryCreate returns false in that case, for an empty string, or for
 * text the Uri constructor rejects.
 */
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Uris
{
    /// <summary>
    /// A Uri that contains only an Image thumbprint.
    /// </summary>
    public class ImageUri : Uri
    {
        private string _thumbprint;

        private ImageUri(string uri) : base(uri) { }

        public string Thumbprint
        {
            get { return _thumbprint ?? (_thumbprint = Segments[Segments.Length - 2].TrimEnd('/')); }
        }

        private bool HasThumbprint => _thumbprint != null || Segments.Length > 1;

        public static ImageUri Create(string uri)
        {
            var imageUri = new ImageUri(uri);
            return imageUri.HasThumbprint ? imageUri : throw new ArgumentException("uri contains no thumbprint");
        }

        public static bool TryCreate(string uri, out ImageUri outUri)
        {
            try
            {
                if (string.IsNullOrEmpty(uri))
                {
                    outUri = null;
                    return false;
                }

                var imageUri = new ImageUri(uri);
                outUri = imageUri.HasThumbprint ? imageUri : null;
                return outUri != null;
            }
            catch
            {
                outUri = null;
                return false;
            }
        }
    }
}
