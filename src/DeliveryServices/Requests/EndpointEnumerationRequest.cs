using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// Plain GET with the base defaults; nothing beyond the URI is set for enumerating endpoints.
    /// </summary>
    public class EndpointEnumerationRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new request for enumerating endpoints on a WSP store.
        /// </summary>
        /// <param name="EndpointUri">URI from which to enumerate endpoints.</param>
        public EndpointEnumerationRequest(Uri EndpointUri) : base(EndpointUri)
        {
        }

        #endregion

        /// <summary>
        /// Returns a simple string representation of this request.
        /// </summary>
        public override string ToString()
        {
            return "Enumerate endpoints (" + Uri + ")";
        }
    }
}
