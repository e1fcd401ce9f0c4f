/*
 * Reads a service response that lists leasing endpoints and keeps the URLs for the call-home and
 * properties endpoints. On success the XML body is parsed, and each url element is matched by the
 * id attribute of its parent element. On failure only an error is logged, with the HTTP status and
 * request URI.
 */
using Dazzle.Logger;
using System.IO;
using System.Xml;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class LeasingEndpointsServiceResponse : AbstractProcessedResponse
    {
        private const string CallHomeId = "CallHome";

        private const string PropertiesId = "Properties";

        public string LeaseCallHomeUrl { get; set; }

        public string LeasePropertiesUrl { get; set; }

        public LeasingEndpointsServiceResponse(DSWebResponse response) : base(response)
        {
        }

        /// <summary>
        /// Scans every url element in document order, so if several share a parent id the last one
        /// wins, and a property stays null when no url element has a matching id. The two checks
        /// are independent ifs, so a url under an element with neither id is ignored without
        /// logging.
        /// </summary>
        protected override void ProcessSuccessResponse()
        {
            var responseContent = Response.Content;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(new MemoryStream(responseContent));
            XmlTextWriter xmlWriter = new XmlTextWriter(new StringWriter());
            xmlDoc.WriteTo(xmlWriter);

            XmlNodeList urlList = xmlDoc.GetElementsByTagName("url");
            for (int i = 0; i < urlList.Count; i++)
            {
                if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == LeasingEndpointsServiceResponse.CallHomeId)
                {
                    LeaseCallHomeUrl = urlList[i].InnerText;
                }

                if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == LeasingEndpointsServiceResponse.PropertiesId)
                {
                    LeasePropertiesUrl = urlList[i].InnerText;
                }
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Leasing Service endpoint service request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
