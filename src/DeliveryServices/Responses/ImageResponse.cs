/*
 * Wraps a delivery service image reply in a RawImage when RawImage accepts its content type.
 * Otherwise, or on a failed HTTP reply, RawImage stays null and an error is logged.
 */
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class ImageResponse : AbstractProcessedResponse
    {
        public RawImage RawImage { get; private set; }

        public ImageResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            if (RawImage.Accepts(Response.ContentType))
            {
                RawImage = new RawImage(Response.Content, Response.ContentType);
            }
            else
            {
                // An unaccepted content type is treated as a general error even though the HTTP
                // call succeeded.
                Status = ResponseStatus.GeneralError;
                Tracer.DServices.Error("Unacceptable image format \"{0}\" returned from service at {1}", Response.ContentType, Response.RequestUri);
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Image request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
