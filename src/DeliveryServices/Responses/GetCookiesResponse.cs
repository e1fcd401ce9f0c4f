/*
 * Collects the Set-Cookie header values of a delivery service reply into a list. If reading them
 * throws, it clears the list, logs the error and marks the response as a general error. A failed
 * HTTP reply is only logged.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class GetCookiesResponse : AbstractProcessedResponse
    {
        public IList<string> Cookies { get; private set; }

        public GetCookiesResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            try
            {
                // Copies the header values into a new list so callers get their own IList.
                Cookies = new List<string>(this.Response.GetHeaders(HttpResponseHeader.SetCookie));
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error(ex, "Failed to get Cookies from service {0}", this.Response.RequestUri);
                SetFailureStatus();
                Status = ResponseStatus.GeneralError;
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("GetCookies request failed with HTTP code {0} from service at {1}", this.Response.Status, this.Response.RequestUri);
        }

        private void SetFailureStatus()
        {
            Cookies = null;
        }
    }
}
