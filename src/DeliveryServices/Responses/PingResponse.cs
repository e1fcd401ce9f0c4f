/*
 * Decides whether a ping reached a delivery service by looking only at the status code and
 * headers, never the body. A response counts as successful if it is a 401 carrying an ObrotroAuth
 * challenge, or if its Content-Type names a current or old discovery content type. A failed ping
 * turns a credentials error into a general error.
 */
using System.Linq;
using System.Net;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class PingResponse : AbstractProcessedResponse, IPingResponse
    {
        public PingResponse(DSWebResponse httpResponse) : base(httpResponse)
        {
        }

        /// <summary>
        /// The discovery-header fallback ignores the status code, so a response of any status with
        /// a discovery Content-Type counts as successful.
        /// </summary>
        protected override bool IsSuccessfulResponse()
        {
            // For 401 error, the server may be a old DS server which use AGSite. Return true to support this case.
            bool isSuccessfulResponse = IsUnauthorized() && ContainsObrotroAuthHeader();

            if (!isSuccessfulResponse)
            {
                isSuccessfulResponse = ContainsObrotroDiscoveryHeader();
            }
            return isSuccessfulResponse;
        }

        private bool ContainsObrotroDiscoveryHeader()
        {
            var contentTypeHeaders = Response.GetHeaders(HttpResponseHeader.ContentType);
            if (contentTypeHeaders != null)
            {
                // This is a substring match, so a Content-Type value that has extra parameters,
                // such as a charset, still matches either discovery type.
                return contentTypeHeaders.Any(x => x.Contains(ContentType.Discovery.ToString()) || x.Contains(ContentType.OldDiscovery.ToString()));
            }
            return false;
        }

        private bool IsUnauthorized()
        {
            return Response.Status == HttpStatusCode.Unauthorized;
        }

        private bool ContainsObrotroAuthHeader()
        {
            var authenticateHeaders = Response.GetHeaders(HttpResponseHeader.WwwAuthenticate);
            if (authenticateHeaders != null)
            {
                return authenticateHeaders.Any(x => x.Contains("ObrotroAuth"));
            }
            return false;
        }

        protected override void ProcessSuccessResponse()
        {
            // Do nothing in case ping successful. Ping needs only http response meta data.
        }

        protected override void ProcessFailureResponse()
        {
            // Only CredentialsError is rewritten; every other failure status is left unchanged.
            if (Status == ResponseStatus.CredentialsError)
            {
                Status = ResponseStatus.GeneralError;
            }
        }
    }
}
