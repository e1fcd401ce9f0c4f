/*
 * Deserializes the JSON body of a connection leasing properties reply into
 * LeasePropertiesResponseModel, and logs failed replies with their HTTP code.
 */
using System.Net;
using System.Text;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class LeasePropertiesResponse : AbstractProcessedResponse
    {
        public LeasePropertiesResponseModel Properties { get; private set; }

        public LeasePropertiesResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.ConnectionLeasing.Error(
                "LeaseProperties failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        protected override void ProcessSuccessResponse()
        {
            // A 204 No Content reply has no body to parse, so Properties stays null. Other success
            // codes decode the body as UTF-8 and deserialize it with Json.NET, and any exception
            // from that is not caught here.
            if (this.Response.Status != System.Net.HttpStatusCode.NoContent)
            {
                this.Properties = JsonConvert.DeserializeObject<LeasePropertiesResponseModel>(Encoding.UTF8.GetString(this.Response.Content));
            }

            Tracer.ConnectionLeasing.Error(
                "LeaseProperties API Response Succeded Status: {0}", Response.Status);
        }
    }
}
