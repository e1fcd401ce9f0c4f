/*
 * Reads the NGS cookie from the headers of a delivery service reply for a standalone browser
 * launch. ngsCookie is set only when the success hook sees HTTP 200; every other path just writes
 * a trace or error line.
 */
using System.Net;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class GetNGSCookieResponse : AbstractProcessedResponse
    {
        public string ngsCookie { get; private set; }

        public GetNGSCookieResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            if (Response.Status == HttpStatusCode.OK)
            {
                var headers = Response.GetAllHeaders();
                // ngsCookie takes whatever the extractor returns, so a reply without the cookie
                // leaves it null and only traces that fact.
                ngsCookie = CookieHandler.ExtractNgsCookie(headers);
                if (ngsCookie == null)
                {
                    Tracer.Launch.Trace("StandAloneBrowser : Response for NGS Cookie request ok, but header response doesn't have cookie");
                    return;
                }
            }
            else
            {
                Tracer.Launch.Trace("StandAloneBrowser : Failed to get ngs cookie with statuc code {0}", Response.Status);
            }
            return;
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("NGS Cookie request for standalone browser launch failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
