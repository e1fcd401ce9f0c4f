using Dazzle.BaseClassLibrary;


namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// Request to retrieve the icon image for a published resource.
    /// </summary>
    public class IconRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new request.
        /// </summary>
        /// <param name="iconUri">URI of the icon image.</param>
        public IconRequest(System.Uri iconUri) : base(iconUri)
        {
            // The base constructor stores iconUri first, and this then swaps in the URI with the
            // machine name added as a query.
            Uri = UriEx.AddPath(iconUri, "?clientName=" + System.Environment.MachineName);
        }

        #endregion

        #region ToString

        /// <summary>
        /// Returns a simple string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            return "Get icon (" + Uri + ")";
        }

        #endregion
    }
}
