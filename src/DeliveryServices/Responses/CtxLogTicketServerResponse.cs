/*
 * Reads the body of a successful response as UTF-8 XML and picks three values out of its property
 * elements by their key attribute, storing them in LogServerUrl, StaTicket and GatewayUrl.
 * ProcessSuccessResponse does the work by calling ParseXmlResponse. Any exception on that path,
 * including one the parser rethrows, clears the three values and sets Status to GeneralError. A
 * failed HTTP response is only logged with its status code and address.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class CtxLogTicketServerResponse : AbstractProcessedResponse
    {
        public string LogServerUrl { get; set; }
        public string StaTicket { get; set; }
        public string GatewayUrl { get; set; }
        public CtxLogTicketServerResponse(DSWebResponse response)
            : base(response)
        {
        }

        public override string ToString()
        {
            // StaTicket and GatewayUrl are reduced to "empty" or "present" so neither value
            // reaches the output, while LogServerUrl is printed as it stands.
            return $"CtxLogTicketServerResponse [LogServerUrl='{LogServerUrl}', StaTicket='{(string.IsNullOrEmpty(StaTicket) ? "empty" : "present")}', GatewayUrl='{(string.IsNullOrEmpty(GatewayUrl) ? "empty" : "present")}']";
        }

        protected override void ProcessSuccessResponse()
        {
            try
            {
                // The bytes are decoded as UTF-8 regardless of any charset the server declared; a
                // null Content throws here and lands in the catch below.
                byte[] content = Response.Content;
                string xmlResponse = System.Text.Encoding.UTF8.GetString(content);
                (string LogServerUrl, string StaTicket, string GatewayUrl)? values = ParseXmlResponse(xmlResponse);
                // Null only when the decoded body is empty; the three properties then keep what
                // they held before, which for a new instance is null.
                if(values != null)
                {
                    LogServerUrl = values.Value.LogServerUrl;
                    StaTicket = values.Value.StaTicket;
                    GatewayUrl = values.Value.GatewayUrl;
                }
            }
            catch (Exception e)
            {
                Tracer.DServices.Error(e, "Failed to parse endpoints from service at {0}", Response.RequestUri);
                SetFailureStatus();
                // SetFailureStatus only clears the three values, so the status itself must be set
                // here.
                Status = ResponseStatus.GeneralError;
            }
        }

        /// <summary>
        /// Returns null for null or empty input, throws for XML that fails to parse, and otherwise
        /// a tuple where any missing key or value becomes an empty string.
        /// </summary>
        private (string LogServerUrl, string StaTicket, string GatewayUrl)? ParseXmlResponse(string xmlResponse)
        {
            if(string.IsNullOrEmpty(xmlResponse))
            {
                // The default of a nullable tuple is null, which is what the caller tests for.
                return default;
            }

            try
            {
                XDocument doc = XDocument.Parse(xmlResponse);
                // The name carries no namespace, so only property elements outside any XML
                // namespace are found, at any depth. For <property key="StaTicket" value="abc"/>,
                // StaTicket becomes "abc". When a key repeats, the first match in document order
                // wins.
                var properties = doc.Descendants("property").ToList();

                string logServerUrl = properties
                    .FirstOrDefault(p => p.Attribute("key")?.Value == "LogServerUrl")
                    ?.Attribute("value")?.Value ?? string.Empty;

                string staTicket = properties
                    .FirstOrDefault(p => p.Attribute("key")?.Value == "StaTicket")
                    ?.Attribute("value")?.Value ?? string.Empty;

                string gatewayUrl = properties
                    .FirstOrDefault(p => p.Attribute("key")?.Value == "GatewayUrl")
                    ?.Attribute("value")?.Value ?? string.Empty;
                return (logServerUrl, staTicket, gatewayUrl);
            }
            catch (Exception ex)
            {
                // Parse errors are written to the console and passed on to the caller's catch,
                // which marks the response as failed.
                Console.WriteLine("Error parsing XML: " + ex.Message);
                throw;
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Endpoint enumeration request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        private void SetFailureStatus()
        {
            LogServerUrl = null;
            StaTicket = null;
            GatewayUrl = null;
        }
    }
}
