/*
 * Builds a POST request whose body is an XML tickets document asking a ticket server for a
 * LogServer ticket. The constructor fixes the method, accept and content types and renders the
 * body with no parameters. AddParameter stores each key and renders the whole body again from
 * TicketType and the dictionary, so the body always reflects every parameter added so far.
 * GenerateXmlRequestBody is static and can be called without an instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Dazzle.DeliveryServicesClient.DeliveryServices;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// Log ticket request posted as XML to a ticket server; the body is built in the constructor
    /// from the ticket type and built again by each AddParameter call.
    /// </summary>
    public class CtxLogTicketServerRequest : DSWebRequest
    {
        public string TicketServerUrl { get; set; }

        public string TicketType { get; set; }

        public Dictionary<string, string> Parameters { get; set; }

        public bool PrefersUserAuthentication { get; set; }

        public CtxLogTicketServerRequest(string serviceTicketUrl, bool prefersUserAuth) 
            : base(new System.Uri(serviceTicketUrl))
        {
            this.TicketServerUrl = serviceTicketUrl ?? string.Empty;
            this.TicketServerUrl = this.TicketServerUrl.TrimEnd('/');
            this.TicketType = "LogServer";
            this.Parameters = new Dictionary<string, string>();
            this.PrefersUserAuthentication = prefersUserAuth;
            this.Method = HttpMethod.POST;
            this.Accept = new AcceptHeaderValue(ContentType.ServiceTicketResponse);
            this.ContentType = ContentType.ServiceTicketContentType;
            // base.Content is the empty string from the defaults, so this equals the body alone,
            // matching what AddParameter later writes.
            this.Content = base.Content + CtxLogTicketServerRequest.GenerateXmlRequestBody(this.TicketType, this.Parameters);
        }

        /// <summary>
        /// With properties null or empty the ticket holds only TicketType; for example, one pair
        /// k=v adds &lt;property key="k" value="v" /&gt; after it.
        /// </summary>
        public static string GenerateXmlRequestBody(string ticketType, Dictionary<string, string> properties = null)
        {
            XDocument xdoc = new XDocument(
                    new XElement("tickets",
                        new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                        new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                        new XElement("ticket",
                            new XAttribute("type", ticketType),
                            new XElement("TicketType", ticketType),
                            properties?.Select(prop => new XElement("property",
                            new XAttribute("key", prop.Key),
                            new XAttribute("value", prop.Value)
                            )) ?? Enumerable.Empty<XElement>()
                            )
                        )
                    );

            return xdoc.ToString();
        }

        /// <summary>
        /// Adds a parameter to participate in the request generation.
        /// </summary>
        public void AddParameter(string key, string value)
        {
            if (!string.IsNullOrEmpty(key))
            {
                // An existing key is overwritten, and a null value becomes an empty value
                // attribute.
                this.Parameters[key] = value ?? string.Empty;
                this.Content = CtxLogTicketServerRequest.GenerateXmlRequestBody(this.TicketType, this.Parameters);
            }
        }

        public override string ToString()
        {
            return $"CtxLogTicketServerRequest [TicketServerUrl='{TicketServerUrl}', TicketType='{TicketType}', Parameters={Parameters.Count}, PrefersUserAuth={PrefersUserAuthentication}]";
        }
    }
}
