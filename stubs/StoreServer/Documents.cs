// Stands in for a Delivery Services store server: the documents it answers with, written from the store's
// data and the request. Documents point to each other by absolute URL under baseUrl.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StoreServer
{
    public partial class StoreServer
    {
        private static readonly XNamespace Resources2 = "http://obrotro.com/delivery-services/2-0/resources";
        private static readonly XNamespace Subscriptions2 = "http://obrotro.com/delivery-services/2-0/subscriptions";
        private static readonly XNamespace Resource1 = "http://obrotro.com/delivery-services/1-0/resource";
        private static readonly XNamespace Subscriptions1 = "http://obrotro.com/dazzleservices/1-0/subscriptions";
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace Launch = "http://obrotro.com/delivery-services/1-0/launch";
        private static readonly XNamespace Sessions = "http://obrotro.com/delivery-services/1-0/sessionstate";
        private static readonly XNamespace PowerOff = "http://obrotro.com/delivery-services/1-0/machinepoweroff";
        private static readonly XNamespace Claims = "http://obrotro.com/delivery-services/1-0/auth/claimsprincipal";

        private static readonly Dictionary<string, string> StoreEndpoints = new Dictionary<string, string>
        {
            { "ListResources", "resources/v2" },
            { "ListSessions", "sessions" },
            { "TokenValidation", "tokens/validate" },
            { "GetCookies", "cookies" },
        };

        private XDocument DiscoveryDocument(string baseUrl)
        {
            return new XDocument(new XElement("Discovery",
                new XElement("Store", new XAttribute("name", (string)_store.Attribute("name")),
                    new XElement("End-point", baseUrl + "endpoints"),
                    LeasingServices(baseUrl),
                    // The one endpoint list holds the auth service's TokenValidation too.
                    new XElement("AuthEnd-point", baseUrl + "endpoints"))));
        }

        private static XDocument EndpointsDocument(string baseUrl)
        {
            return new XDocument(new XElement("endpoints",
                StoreEndpoints.Select(e => new XElement("endpoint", new XAttribute("id", e.Key), new XElement("url", baseUrl + e.Value)))));
        }

        private static string ResourceUrl(string baseUrl, string version, XElement resource, string action = "")
        {
            return baseUrl + "resources/" + version + "/" + Uri.EscapeDataString(Id(resource)) + (action == "" ? "" : "/" + action);
        }

        private XDocument ResourcesDocument(string baseUrl)
        {
            return new XDocument(new XElement(Resources2 + "resources",
                new XAttribute(XNamespace.Xmlns + "a", Subscriptions2),
                new XAttribute("enumeration", "success"),
                new XAttribute(Subscriptions2 + "subscriptionsstatus", "enabled"),
                _resources.Select(r => ResourceV2(r, baseUrl))));
        }

        /// <summary>
        /// One resource of the v2 document, in the names DeliveryServicesV1Handler's stylesheet produces.
        /// </summary>
        private XElement ResourceV2(XElement resource, string baseUrl)
        {
            XNamespace ns = Resources2;
            _subscriptions.TryGetValue(Id(resource), out Subscription subscription);
            return new XElement(ns + "resource",
                new XElement(ns + "id", Id(resource)),
                new XElement(ns + "link", new XElement(ns + "url", ResourceUrl(baseUrl, "v2", resource))),
                Description(ns, resource),
                new XElement(ns + "image", new XElement(ns + "url", baseUrl + "Image/" + Thumbprint(resource))),
                new XElement(ns + "icon", new XElement(ns + "url", ResourceUrl(baseUrl, "v2", resource, "icon"))),
                new XElement(Subscriptions2 + "subscriptionactions", new XElement(ns + "url", ResourceUrl(baseUrl, "v2", resource, "subscription"))),
                Type(resource) == "rade"
                    ? new XElement(ns + "launchrade", new XElement(ns + "url", ResourceUrl(baseUrl, "v2", resource, "launch/rade")))
                    : new XElement(ns + "launchica", new XElement(ns + "url", ResourceUrl(baseUrl, "v2", resource, "launch/ica"))),
                new XElement(ns + "recordlaunch", new XElement(ns + "url", ResourceUrl(baseUrl, "v2", resource, "recordlaunch"))),
                resource.Attribute("poweroff") == null ? null : new XElement(ns + "machinepoweroff", ResourceUrl(baseUrl, "v2", resource, "poweroff")),
                new XElement(Subscriptions2 + "subscriptionstatus", subscription == null ? "notsubscribed" : "subscribed"),
                subscription == null ? null : new XElement(Subscriptions2 + "subscriptionid", subscription.Id),
                subscription == null ? null : new XElement(Subscriptions2 + "subscriptiondata", Properties(Subscriptions2, subscription)));
        }

        /// <summary>
        /// What both versions say of a resource, in the version's namespace.
        /// </summary>
        private static IEnumerable<XElement> Description(XNamespace ns, XElement resource)
        {
            return new[]
            {
                new XElement(ns + "title", (string)resource.Attribute("name")),
                new XElement(ns + "summary", (string)resource.Attribute("description") ?? ""),
                new XElement(ns + "path", (string)resource.Attribute("path") ?? "\\"),
                new XElement(ns + "resourcetype", Type(resource) == "desktop" ? "Desktop" : "Application"),
                new XElement(ns + "clienttypes", new XElement(ns + "clienttype", Type(resource) == "rade" ? "rade" : "ica30")),
                new XElement(ns + "enabled", (string)resource.Attribute("launch") != "disabled" ? "true" : "false"),
            };
        }

        private static IEnumerable<XElement> Properties(XNamespace ns, Subscription subscription)
        {
            return subscription.Properties.Select(p => new XElement(ns + "property", new XAttribute("key", p.Key),
                p.Value.Select(v => new XElement(ns + "value", v))));
        }

        /// <summary>
        /// The same store as a v1 Atom feed: each entry holds one resource in the v1 names.
        /// </summary>
        private XDocument AtomFeed(string baseUrl)
        {
            return new XDocument(new XElement(Atom + "feed",
                new XAttribute(XNamespace.Xmlns + "p1", Resource1),
                new XAttribute(XNamespace.Xmlns + "p2", Subscriptions1),
                new XAttribute(Resource1 + "enumeration", "success"),
                new XAttribute(Subscriptions1 + "subscriptionStatus", "enabled"),
                new XElement(Atom + "id", baseUrl + "resources/v1"),
                new XElement(Atom + "title", (string)_store.Attribute("name")),
                new XElement(Atom + "updated", DateTime.UtcNow.ToString("s") + "Z"),
                _resources.Select(r => new XElement(Atom + "entry",
                    new XElement(Atom + "id", ResourceUrl(baseUrl, "v1", r)),
                    new XElement(Atom + "title", (string)r.Attribute("name")),
                    new XElement(Atom + "updated", DateTime.UtcNow.ToString("s") + "Z"),
                    ResourceV1(r, baseUrl)))));
        }

        /// <summary>
        /// One resource in the v1 names, as an Atom entry holds it.
        /// </summary>
        private XElement ResourceV1(XElement resource, string baseUrl)
        {
            XNamespace ns = Resource1;
            _subscriptions.TryGetValue(Id(resource), out Subscription subscription);
            return new XElement(ns + "resource",
                new XElement(ns + "id", Id(resource)),
                new XElement(ns + "link", new XAttribute("href", ResourceUrl(baseUrl, "v1", resource))),
                Description(ns, resource),
                new XElement(ns + "images", new XElement(ns + "image", new XAttribute("size", 32), new XAttribute("depth", 32))),
                new XElement(ns + "methods",
                    Method("image", baseUrl + "Image/" + Thumbprint(resource)),
                    Method("icon", ResourceUrl(baseUrl, "v1", resource, "icon")),
                    Method("subscription", ResourceUrl(baseUrl, "v1", resource, "subscription")),
                    Type(resource) == "rade"
                        ? Method("launch/rade", ResourceUrl(baseUrl, "v1", resource, "launch/rade"))
                        : Method("launch/ica", ResourceUrl(baseUrl, "v1", resource, "launch/ica"))),
                new XElement(Subscriptions1 + "subscription",
                    new XElement(Subscriptions1 + "status", subscription == null ? "notsubscribed" : "subscribed"),
                    subscription == null ? null : new XElement(Subscriptions1 + "subscriptionId", subscription.Id),
                    new XElement(Subscriptions1 + "resourceId", Id(resource)),
                    subscription == null ? null : new XElement(Subscriptions1 + "data", Properties(Subscriptions1, subscription))));
        }

        private static XElement Method(string service, string url)
        {
            return new XElement(Resource1 + "method", new XAttribute("service", service), new XElement(Resource1 + "url", url));
        }

        /// <summary>
        /// The launch outcome the data gives the resource; a retry answers with the launch URL again
        /// (attempt n+1) until the data's number of retries is used up.
        /// </summary>
        private XDocument LaunchResult(XElement resource, HttpListenerRequest request, string launchUrl)
        {
            string outcome = (string)resource.Attribute("launch");
            int attempt = int.TryParse(request.QueryString["attempt"], out int parsed) ? parsed : 1;
            XElement detail;
            if (outcome == "retry" && attempt <= ((int?)resource.Attribute("retries") ?? 1))
            {
                detail = new XElement(Launch + "retry",
                    new XAttribute("after", (int?)resource.Attribute("after") ?? 1),
                    new XAttribute("reason", "ResourceStarting"),
                    new XAttribute("url", launchUrl + "?attempt=" + (attempt + 1)));
            }
            else if (outcome == "failure")
            {
                detail = new XElement(Launch + "error",
                    new XAttribute("id", (string)resource.Attribute("error") ?? "GeneralError"),
                    resource.Attribute("extendedId") == null ? null : new XElement(Launch + "extendedId", (string)resource.Attribute("extendedId")));
            }
            else
            {
                outcome = "success";
                string user = (string)_store.Element("user").Attribute("name");
                detail = Type(resource) == "rade"
                    ? new XElement(Launch + "rade", RadeFile(resource, user))
                    : new XElement(Launch + "ica", IcaFile(resource, user, request.Headers["Obrotro-TransactionId"] ?? ""));
            }
            return new XDocument(new XElement(Launch + "launchresult", new XAttribute("status", outcome),
                new XElement(Launch + "result", detail)));
        }

        private static string IcaFile(XElement resource, string user, string transactionId)
        {
            string name = (string)resource.Attribute("name");
            string[] domainUser = user.Split('\\');
            // The address is fixed at the loopback interface, where a real store's file names the
            // machine or gateway that serves the session.
            return "[WFClient]\r\nVersion=2\r\n[ApplicationServers]\r\n" + name + "=\r\n[" + name + "]\r\n"
                + "Address=127.0.0.1:1494\r\nLaunchReference=" + Guid.NewGuid().ToString("N") + "\r\n"
                + "InitialProgram=#" + name + "\r\n"
                + "DesktopViewer-ForceFullScreenStartup=" + (Type(resource) == "desktop" ? "On" : "Off") + "\r\n"
                + "Domain=" + domainUser[0] + "\r\nUsername=" + domainUser[domainUser.Length - 1] + "\r\n"
                + "TransactionId=" + transactionId + "\r\n";
        }

        private static string RadeFile(XElement resource, string user)
        {
            return "[RADE]\r\nResource=" + Id(resource) + "\r\nName=" + (string)resource.Attribute("name") + "\r\nUser=" + user
                + "\r\nTicket=" + Guid.NewGuid().ToString("N") + "\r\n";
        }

        /// <summary>
        /// Adds, modifies or deletes the user's subscription to the resource as the request says.
        /// </summary>
        private Answer Subscribe(XElement resource, string body, bool v1)
        {
            var update = XElement.Parse(body);
            string type = (string)update.Attribute("updateType");
            var properties = update.Descendants().Where(e => e.Name.LocalName == "property")
                .GroupBy(e => (string)e.Attribute("key"))
                .ToDictionary(g => g.Key, g => g.SelectMany(p => p.Elements().Where(v => v.Name.LocalName == "value")).Select(v => v.Value).ToList());
            _subscriptions.TryGetValue(Id(resource), out Subscription subscription);
            if (type == "modify" && subscription == null)
            {
                return Xml(new XDocument(new XElement(Subscriptions2 + "subscriptionConflict",
                    new XElement(Subscriptions2 + "reason", "InvalidResourceState"))), "application/vnd.obrotro.subscriptionconflict+xml");
            }
            if (type == "delete")
            {
                _subscriptions.Remove(Id(resource));
                subscription = null;
            }
            else if (subscription == null)
            {
                subscription = _subscriptions[Id(resource)] = new Subscription(properties);
            }
            else
            {
                foreach (var property in properties)
                {
                    subscription.Properties[property.Key] = property.Value;
                }
            }
            XNamespace ns = v1 ? Subscriptions1 : Subscriptions2;
            return Xml(new XDocument(new XElement(ns + "subscriptionResult",
                subscription == null ? null : new XElement(ns + (v1 ? "subscriptionId" : "subscriptionid"), subscription.Id),
                new XElement(ns + (v1 ? "resourceId" : "resourceid"), Id(resource)),
                new XElement(ns + "status", subscription == null ? "notsubscribed" : "subscribed"),
                subscription == null ? null : new XElement(ns + "data", Properties(ns, subscription)))),
                "application/vnd.obrotro.subscriptionresult+xml");
        }

        /// <summary>
        /// The user's disconnected sessions, and the active ones too when the parameters ask for them.
        /// </summary>
        private XDocument SessionsDocument(string baseUrl, string body)
        {
            bool includeActive = XElement.Parse(body).Elements().Any(e => e.Name.LocalName == "includeActiveSessions" && e.Value == "true");
            var sessions = _sessions.Where(s => includeActive || (string)s.Attribute("state") != "Active");
            return new XDocument(new XElement(Sessions + "sessionstate",
                new XElement(Sessions + "sessions", sessions.Select(s =>
                {
                    var resource = _resources.First(r => Id(r) == (string)s.Attribute("resource"));
                    return new XElement(Sessions + "session",
                        new XElement(Sessions + "id", (string)s.Attribute("id")),
                        new XElement(Sessions + "resourceId", Id(resource)),
                        new XElement(Sessions + "state", (string)s.Attribute("state")),
                        new XElement(Sessions + "launchUrl", ResourceUrl(baseUrl, "v2", resource, "launch/ica")));
                }))));
        }

        private static XDocument PowerOffResult(bool success, string errorId)
        {
            return new XDocument(new XElement(PowerOff + "machinePowerOffResult",
                new XAttribute("status", success ? "success" : "failed"),
                success ? null : new XElement(PowerOff + "errorId", errorId ?? "GeneralError")));
        }

        /// <summary>
        /// The claims of the store's user.
        /// </summary>
        private XDocument ClaimsDocument()
        {
            var user = _store.Element("user");
            Func<string, object, XElement> claim = (type, content) => new XElement(Claims + "claim", new XAttribute("type", "uri:obrotro.deliveryservices.claim." + type), content);
            Func<string, string, XElement> property = (name, value) => new XElement(Claims + "property", new XAttribute("name", name), new XAttribute("value", value));
            return new XDocument(new XElement(Claims + "claimsPrincipal",
                new XElement(Claims + "identity", new XAttribute("name", (string)user.Attribute("name"))),
                new XElement(Claims + "claims",
                    claim("directoryproperties", new object[]
                    {
                        new XAttribute("value", (string)user.Attribute("sid") ?? "unknown"),
                        new XElement(Claims + "properties",
                            property("displayName", (string)user.Attribute("displayName")),
                            property("userPrincipalName", (string)user.Attribute("upn")),
                            property("emailAddress", (string)user.Attribute("email")))
                    }),
                    claim("obrotroUserClaim", new XElement(Claims + "properties", property("ctx_user", "{\"oid\":\"" + (string)user.Attribute("oid") + "\"}"))),
                    claim("obrotroIdentitySubject", new XAttribute("value", (string)user.Attribute("guid"))))));
        }
    }
}
