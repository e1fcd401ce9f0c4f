using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public class GetNGSCookiesRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new request for retrieving cookies.
        /// </summary>
        /// <param name="EndpointUri">URI from which to retrieve cookies.</param>
        /// <param name="StoreUri">URI of the store whose host is sent along.</param>
        public GetNGSCookiesRequest(Uri EndpointUri, Uri StoreUri) : base(EndpointUri)
        {
            Method = HttpMethod.GET;
            // Only the host of the store URI is sent, with no scheme, port or path; a null
            // StoreUri throws.
            Headers.Add("ctx-wsp-location", StoreUri.Host);
        }

        #endregion

        /// <summary>
        /// Returns a simple string representation of this request.
        /// </summary>
        public override string ToString()
        {
            return "Get cookies(" + Uri + ")";
        }
    }
}
