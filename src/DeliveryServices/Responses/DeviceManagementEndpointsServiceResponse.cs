/*
 * Reads the XML list of device-management endpoints. On success, the whole document is kept as a
 * string, and each url element's text is stored in the property chosen by the id attribute of its
 * parent element. On failure, the HTTP code and request URI are only logged.
 */
using Dazzle.Logger;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class DeviceManagementEndpointsServiceResponse : AbstractProcessedResponse
    {
        private const string DeviceManagementId = "DeviceManagement";
        private const string ApplicationDeregistrationId = "ApplicationDeregistration";
        private const string SignalRHubID = "SignalRHub";
        private const string AzureSignalRServiceID = "AzureSignalRService";
        public string DeviceManagementUrl { get; set; }
        public string ApplicationDeregistrationUrl { get; set; }
        public string SignalRHubConnectionEndPoint { get; set; }
        public string AzureSignalRServiceEndPoint { get; set; }
        public string DocXmlString { get; private set; }

        public DeviceManagementEndpointsServiceResponse(DSWebResponse response) : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            XmlDocument doc = new XmlDocument();
            // Load throws when the body is not well-formed XML, and nothing in this method catches
            // that exception.
            doc.Load(new MemoryStream(Response.Content));
            StringWriter sw = new StringWriter();
            XmlTextWriter tx = new XmlTextWriter(sw);
            doc.WriteTo(tx);
            DocXmlString = sw.ToString();
            // GetElementsByTagName finds url elements at any depth. For example, a parent with
            // id="DeviceManagement" around <url>x</url> sets DeviceManagementUrl to x.
            XmlNodeList urlList = doc.GetElementsByTagName("url");
            for (int i = 0; i < urlList.Count; i++)
            {
                // A url whose parent has no id attribute makes GetNamedItem return null and the
                // Value access throw. When two urls share an id, the later one wins, and ids
                // outside the four constants are ignored.
                if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == DeviceManagementId)
                {
                    DeviceManagementUrl = urlList[i].InnerText;
                }
                else if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == ApplicationDeregistrationId)
                {
                    ApplicationDeregistrationUrl = urlList[i].InnerText;
                }
                else if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == AzureSignalRServiceID)
                {
                    AzureSignalRServiceEndPoint = urlList[i].InnerText;
                }
                else if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == SignalRHubID)
                {
                    SignalRHubConnectionEndPoint = urlList[i].InnerText;
                }
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Device Mgmt endpointservice request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
