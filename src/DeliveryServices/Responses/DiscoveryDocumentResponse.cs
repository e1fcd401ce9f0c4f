/*
 * Parses a discovery document into endpoint URLs. ProcessSuccessResponse loads the body into an
 * XmlDocument and keeps a serialized copy in DocXmlString. It takes the text of the first
 * AuthEnd-point and End-point elements, then maps EndpointsService elements to properties by their
 * name attribute. Values not found stay null, and a failed HTTP response is only logged.
 */
using System;
using System.Xml;
using System.IO;

using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// Parsed response from discovery document request.
    /// </summary>
    public class DiscoveryDocumentResponse : AbstractProcessedResponse
    {
        public string DocXmlString { get; private set; }

        public string EndpointUrl { get; private set; }

        public string AuthEndpointUrl { get; private set; }

        public string LeasingEndpointsService { get; private set; }

        public string LeasingSyncEndpointsService { get; private set; }
        
        public string SessionRecordingCloudEndpointsService { get; private set; }

        public string MicroappsEndpointsService { get; private set; }

        public string ZTNAEndpointsService { get; private set; }

        public DiscoveryDocumentResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            XmlDocument doc = new XmlDocument();

            // Malformed XML throws here; this method does not catch it.
            doc.Load(new MemoryStream(Response.Content));

            // Re-serializes the loaded document to a string; DocXmlString and the trace output
            // hold this form, not the raw bytes.
            System.IO.StringWriter swriter = new System.IO.StringWriter();
            XmlTextWriter xwriter = new XmlTextWriter(swriter);
            doc.WriteTo(xwriter);
            DocXmlString = swriter.ToString();

            if (Tracer.DServices.IsEnabled(TraceKind.Trace))
            {
                Tracer.DServices.Trace("Discovery doc is:");
                Tracer.DServices.Trace(DocXmlString);
            }

            // Matches by qualified tag name anywhere in the document, and only the first match is
            // used.
            XmlNodeList list = doc.GetElementsByTagName("AuthEnd-point");

            if (list.Count != 0)
            {
                AuthEndpointUrl = list[0].InnerText;
                Tracer.DServices.Trace("Auth End-point URL is: " + AuthEndpointUrl);
            }

            list = doc.GetElementsByTagName("End-point");

            if (list.Count != 0)
            {
                EndpointUrl = list[0].InnerText;
                Tracer.DServices.Trace("End-point URL is: " + EndpointUrl);
            }

            list = doc.GetElementsByTagName("EndpointsService");

            // Each name attribute is compared ordinally and case-sensitively against five values;
            // unlisted names are ignored. A later element with the same name overwrites an earlier
            // one. For example, name="microApps" sets MicroappsEndpointsService to that element's
            // text.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Attributes.GetNamedItem("name").Value.Equals("leasingService"))
                {
                    LeasingEndpointsService = list[i].InnerText;
                }
                else if (list[i].Attributes.GetNamedItem("name").Value.Equals("leasingSyncService"))
                {
                    LeasingSyncEndpointsService = list[i].InnerText;
                }
                else if (list[i].Attributes.GetNamedItem("name").Value.Equals("SessionRecordingCloudService"))
                {
                    SessionRecordingCloudEndpointsService = list[i].InnerText;
                }
                else if (list[i].Attributes.GetNamedItem("name").Value.Equals("microApps"))
                {
                    MicroappsEndpointsService = list[i].InnerText;
                }
                else if (list[i].Attributes.GetNamedItem("name").Value.Equals("SecureAccessServicesEndpoint"))
                {
                    ZTNAEndpointsService = list[i].InnerText;
                }
            }
        }
        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Discovery Document request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
