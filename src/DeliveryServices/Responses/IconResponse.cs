/*
 * Holds the raw body of a delivery service icon reply as bytes. A failed reply is only logged and
 * leaves IconBytes null.
 */
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class IconResponse : AbstractProcessedResponse
    {
        public byte[] IconBytes { get; private set; }

        public IconResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            // The content array is stored as given, with no format check.
            IconBytes = this.Response.Content;
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Icon request failed with HTTP code {0} from service at {1}", this.Response.Status, this.Response.RequestUri);
        }
    }
}
