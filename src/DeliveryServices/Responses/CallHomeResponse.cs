namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using System.Net;
    using Logger;

    /// <summary>
    /// Models a CallHome response and provides the response bytes for relaying back to the caller.
    /// </summary>
    public class CallHomeResponse : AbstractProcessedResponse
    {
        public byte[] ResponseBytes { get; private set; }

        public CallHomeResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.ConnectionLeasing.Error("CallHomeResponse failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        protected override void ProcessSuccessResponse()
        {
            // A 204 leaves ResponseBytes null, so callers must expect null on success.
            if (Response.Status != HttpStatusCode.NoContent)
            {
                // The response content is passed back up to the caller unchanged.
                ResponseBytes = Response.Content;
            }
            Tracer.ConnectionLeasing.Trace("CallHome API Response Succeded");
        }
    }
}
