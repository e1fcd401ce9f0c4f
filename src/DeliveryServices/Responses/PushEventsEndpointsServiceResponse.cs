/*
 * Reads the XML list of push-events endpoints. On success, it keeps the document as a string and
 * picks out the registration and deregistration URLs by the id attribute of each url element's
 * parent. On failure, it only logs the HTTP code and request URI.
 */
using Dazzle.Logger;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class PushEventsEndpointsServiceResponse : AbstractProcessedResponse
    {
        private const string PushEventsRegistrationId = "PushEventsRegistration";
        private const string PushEventsDeregistrationId = "PushEventsDeregistration";
        public string PushEventsRegistrationEndpoint { get; set; }
        public string PushEventsDeregistrationEndpoint { get; set; }
        public string DocXmlString { get; private set; }

        public PushEventsEndpointsServiceResponse(DSWebResponse response) : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            XmlDocument doc = new XmlDocument();
            // Load throws on a body that is not well-formed XML, and this method does not catch
            // it.
            doc.Load(new MemoryStream(Response.Content));
            StringWriter sw = new StringWriter();
            XmlTextWriter tx = new XmlTextWriter(sw);
            doc.WriteTo(tx);
            DocXmlString = sw.ToString();
            XmlNodeList urlList = doc.GetElementsByTagName("url");
            // When no url elements exist, both endpoint properties stay null.
            if (urlList.Count != 0)
            {
                for (int i = 0; i < urlList.Count; i++)
                {
                    // A parent element without an id attribute makes the Value access throw. A
                    // repeated id keeps the last url, and other ids are ignored.
                    if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == PushEventsRegistrationId)
                    {
                        PushEventsRegistrationEndpoint = urlList[i].InnerText;
                    }
                    else if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == PushEventsDeregistrationId)
                    {
                        PushEventsDeregistrationEndpoint = urlList[i].InnerText;
                    }
                }
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Push Events Endpoints request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
