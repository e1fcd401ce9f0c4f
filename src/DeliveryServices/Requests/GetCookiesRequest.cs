using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public class GetCookiesRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new request for retrieving cookies.
        /// </summary>
        /// <param name="EndpointUri">URI from which to retrieve cookies.</param>
        public GetCookiesRequest(Uri EndpointUri) : base(EndpointUri)
        {
            Method = HttpMethod.POST;
            // The header tells the server whether the client uses a secure channel; any scheme but
            // https gives "No".
            bool isHttpsChannel = EndpointUri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase);
            Headers.Set("X-Obrotro-IsUsingHTTPS", (isHttpsChannel ? @"Yes" : @"No"));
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
