using System.Collections.Generic;
using System.IO;
using System.Xml;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// A store's list of endpoints: each endpoint element's id attribute and its url child.
    /// </summary>
    public class EndpointEnumerationResponse : AbstractProcessedResponse
    {
        /// <summary>
        /// The endpoints' URLs by id; empty when the request failed. A repeated id keeps its last URL.
        /// </summary>
        public IDictionary<string, string> Endpoints { get; } = new Dictionary<string, string>();

        public EndpointEnumerationResponse(DSWebResponse response) : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(new MemoryStream(Response.Content));

            foreach (XmlElement endpoint in xmlDoc.GetElementsByTagName("endpoint"))
            {
                var url = endpoint["url"];
                if (endpoint.HasAttribute("id") && url != null)
                {
                    Endpoints[endpoint.GetAttribute("id")] = url.InnerText;
                }
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Endpoint enumeration failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
