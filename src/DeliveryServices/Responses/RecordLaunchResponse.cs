/*
 * Handles the reply to a record-launch request. On HTTP success it keeps the body bytes and logs a
 * trace, and on failure it only logs the status and request URI.
 */
using System.Net;
using Dazzle.Logger;
using Dazzle.BaseClassLibrary.Xml.Serialization;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class RecordLaunchResponse : AbstractProcessedResponse
    {
        public byte[] ResponseBytes
        {
            get;
            private set;
        }

        public RecordLaunchResponse(DSWebResponse response) : base(response)
        {
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("RecordLaunchResponse failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        protected override void ProcessSuccessResponse()
        {
            // A 204 No Content reply has no body, so ResponseBytes stays null for it; any other
            // success status stores the raw content.
            if (Response.Status != HttpStatusCode.NoContent)
                ResponseBytes = Response.Content;

            Tracer.DServices.Trace("RecordLaunchUrl succeeded with response status code : {0}", Response.Status);        
        }
    }
}
