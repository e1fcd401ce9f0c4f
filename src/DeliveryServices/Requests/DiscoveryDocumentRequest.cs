namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// Fetches a discovery document with GET, the base default method, and only the Accept header
    /// narrowed to the discovery content type.
    /// </summary>
    public class DiscoveryDocumentRequest : DSWebRequest
    {
        /// <summary>
        /// Creates a new request for retrieving a DDF.
        /// </summary>
        /// <param name="docUri">URI from which to retrieve the DDF.</param>
        public DiscoveryDocumentRequest(System.Uri docUri) : base(docUri)
        {
            this.Accept = ContentType.Discovery;
        }

        #region ToString

        /// <summary>
        /// Returns a simple string representation of this request.
        /// </summary>
        public override string ToString()
        {
            return "Get dicovery document (" + this.Uri + ")";
        }

        #endregion
    }
}
