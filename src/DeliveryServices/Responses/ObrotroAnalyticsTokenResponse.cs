/*
 * On success, loads the response content as an XML document and keeps its re-serialized text in
 * DocXmlString; on failure, logs the status and leaves DocXmlString null.
 */
using System.IO;
using System.Xml;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// Models a Obrotro analytics token response.
    /// </summary>
    public class ObrotroAnalyticsTokenResponse : AbstractProcessedResponse
    {
        public string DocXmlString
        {
            get;
            private set;
        }

        public ObrotroAnalyticsTokenResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            var document = new XmlDocument();
            // This runs from the base constructor, so content that is not well-formed XML throws
            // XmlException out of the constructor.
            document.Load(new MemoryStream(Response.Content));
            var stringWriter = new StringWriter();
            var xmlWriter = new XmlTextWriter(stringWriter);
            document.WriteTo(xmlWriter);
            DocXmlString = stringWriter.ToString();
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Obrotro Analytics token request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
