/*
 * Reads a leasing-sync endpoint listing and stores the URLs for four operations: root metadata, a
 * single file, children metadata and multiple files. The success path parses the XML body, visits
 * every url element, and routes its text by the id attribute of its parent element. The failure
 * path only logs the HTTP status and request URI.
 */
using Dazzle.Logger;
using System.IO;
using System.Xml;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class LeasingSyncEndpointsServiceResponse : AbstractProcessedResponse
    {
        /// <summary>
        /// These constants must match the id attribute values sent by the service exactly, because
        /// the comparison is case-sensitive ordinal string equality.
        /// </summary>
        private const string GetRootMetadataId = "GetRootMetadata";

        private const string GetFileId = "GetFile";

        private const string GetChildrenMetadataId = "GetChildrenMetadata";

        private const string GetFilesId = "GetFiles";

        public string LeaseSync_GetRootMetadataUrl { get; set; }

        public string LeaseSync_GetFileUrl { get; set; }

        public string LeaseSync_GetChildrenMetadataUrl { get; set; }

        public string LeaseSync_GetFilesUrl { get; set; }

        public LeasingSyncEndpointsServiceResponse(DSWebResponse response) : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            var responseContent = Response.Content;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(new MemoryStream(responseContent));
            XmlTextWriter xmlWriter = new XmlTextWriter(new StringWriter());
            xmlDoc.WriteTo(xmlWriter);

            // For example, a url under an element with id GetFile sets LeaseSync_GetFileUrl, and
            // one under id GetFiles sets LeaseSync_GetFilesUrl. Any other id is logged and
            // skipped, and a later url with the same id overwrites an earlier one. Properties with
            // no matching url stay null.
            XmlNodeList urlList = xmlDoc.GetElementsByTagName("url");
            for (int i = 0; i < urlList.Count; i++)
            {
                if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == LeasingSyncEndpointsServiceResponse.GetRootMetadataId)
                {
                    LeaseSync_GetRootMetadataUrl = urlList[i].InnerText;
                }
                else if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == LeasingSyncEndpointsServiceResponse.GetFileId)
                {
                    LeaseSync_GetFileUrl = urlList[i].InnerText;
                }
                else if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == LeasingSyncEndpointsServiceResponse.GetChildrenMetadataId)
                {
                    LeaseSync_GetChildrenMetadataUrl = urlList[i].InnerText;
                }
                else if (urlList[i].ParentNode.Attributes.GetNamedItem("id").Value == LeasingSyncEndpointsServiceResponse.GetFilesId)
                {
                    LeaseSync_GetFilesUrl = urlList[i].InnerText;
                }
                else
                {
                    Tracer.DServices.Error("Leasing Sync Service endpoint service response contains an unknown endpoint id {0} from service at {1}", urlList[i].ParentNode.Attributes.GetNamedItem("id").Value, Response.RequestUri);
                }
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Leasing Sync Service enpoint service request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
