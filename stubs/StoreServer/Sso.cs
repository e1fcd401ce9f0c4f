// Stands in for the store's token, cookie and single sign-on services: the NGS cookie endpoint, an AJAX
// endpoint, the analytics token service and the log ticket server below /Obrotro/Store/sso/, ZTNA's
// /cgi/login, and CEM's mode URL over HTTPS (TlsServer). Sign-in answers go to the auth domain of the
// store user's UPN; the secondary token is the one every answer carries.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace StoreServer
{
    public partial class StoreServer
    {
        private const string AuthDomainHeader = "X-Obrotro-Athena-Auth-Domain";

        private TlsServer _modeServer;

        /// <summary>
        /// Serves CEM's mode URL, https://hostName:8443/Obrotro/Workspace/v1/Mode, on the addresses
        /// hostName resolves to, until Stop; returns the thumbprint of the certificate made for it.
        /// </summary>
        public string ServeMode(string hostName)
        {
            _modeServer = new TlsServer(hostName, 8443, (method, path, headers) =>
                method == "GET" && path == "/Obrotro/Workspace/v1/Mode" ? SignIn(headers[AuthDomainHeader]) : new Answer(404));
            return _modeServer.Thumbprint;
        }

        /// <summary>
        /// Routes below /Obrotro/Store/sso/.
        /// </summary>
        private Answer SsoRoute(string[] parts, HttpListenerRequest request, string body, string baseUrl, HttpListenerResponse response)
        {
            bool post = request.HttpMethod == "POST";
            switch (parts.Length > 1 ? parts[1] : "")
            {
                case "ngscookie" when !post:
                    return NgsCookie(request, response);
                case "ajax":
                    return Ajax(request, body);
                case "analyticstoken" when post:
                    return AnalyticsToken();
                case "logticket" when post:
                    return LogTicket(body, baseUrl);
            }
            return null;
        }

        /// <summary>
        /// 200 for the auth domain of the store user's UPN, 403 for any other; the token comes with
        /// every answer.
        /// </summary>
        private Answer SignIn(string authDomain)
        {
            string upn = (string)_store.Element("user").Attribute("upn");
            return new Answer(authDomain == upn.Substring(upn.IndexOf('@') + 1) ? 200 : 403);
        }

        private Answer ZtnaLogin(HttpListenerRequest request)
        {
            return request.HttpMethod == "POST" ? SignIn(request.Headers[AuthDomainHeader]) : null;
        }

        /// <summary>
        /// An NGS session cookie for a workspace at this store's host (header ctx-wsp-location);
        /// 401 for any other location.
        /// </summary>
        private static Answer NgsCookie(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.Headers["ctx-wsp-location"] != request.Url.Host)
            {
                return new Answer(401);
            }
            response.Headers.Add(HttpResponseHeader.SetCookie, "NGSSESSION=" + Guid.NewGuid().ToString("N") + "; Path=/; HttpOnly");
            return new Answer(200);
        }

        /// <summary>
        /// A PNG of the size in the query when the request accepts image/png; otherwise the
        /// request's method, path and query and body as text.
        /// </summary>
        private static Answer Ajax(HttpListenerRequest request, string body)
        {
            if ((request.AcceptTypes ?? new string[0]).Contains("image/png"))
            {
                return new Answer(200, Png.Create(int.Parse(request.QueryString["size"]), "808080"), "image/png");
            }
            return new Answer(200, Encoding.UTF8.GetBytes(request.HttpMethod + " " + request.Url.PathAndQuery + "\n" + body), "text/plain; charset=utf-8");
        }

        /// <summary>
        /// A new analytics ticket for the store's user, valid for an hour.
        /// </summary>
        private Answer AnalyticsToken()
        {
            return Xml(new XDocument(new XElement("ticketResponse",
                new XElement("ticket", Guid.NewGuid().ToString("N")),
                new XElement("user", (string)_store.Element("user").Attribute("name")),
                new XElement("expires", DateTime.UtcNow.AddHours(1).ToString("o")))), "application/vnd.obrotro.ticketresponse+xml");
        }

        /// <summary>
        /// A ticket of the type the request asks for, with the log server and a new STA ticket; the
        /// store has no gateway.
        /// </summary>
        private static Answer LogTicket(string body, string baseUrl)
        {
            string type = (string)XDocument.Parse(body).Root.Element("ticket").Attribute("type");
            return Xml(new XDocument(new XElement("tickets", new XElement("ticket", new XAttribute("type", type),
                new XElement("property", new XAttribute("key", "LogServerUrl"), new XAttribute("value", baseUrl + "logs")),
                new XElement("property", new XAttribute("key", "StaTicket"), new XAttribute("value", "STA" + Guid.NewGuid().ToString("N").ToUpperInvariant()))))),
                "application/vnd.obrotro.serviceticketsresults+xml");
        }
    }
}
