// Stands in for a Delivery Services store server's connection leasing services: the leasing and leasing sync
// endpoint lists the discovery document names, lease properties (from the store's data file) and call home.
// Lease properties and call home serve only a request that carries a secondary token this server issued; a GET
// without any token is the sign-in, answered with just the newly issued token; any other gets 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace StoreServer
{
    public partial class StoreServer
    {
        private const string TokenScheme = "ObrotroAuth ";

        private static readonly Dictionary<string, string> LeasingEndpoints = new Dictionary<string, string>
        {
            { "CallHome", "leasing/callhome" },
            { "Properties", "leasing/properties" },
        };

        private static readonly Dictionary<string, string> LeasingSyncEndpoints = new Dictionary<string, string>
        {
            { "GetRootMetadata", "leasing/sync/rootmetadata" },
            { "GetFile", "leasing/sync/file" },
            { "GetChildrenMetadata", "leasing/sync/childrenmetadata" },
            { "GetFiles", "leasing/sync/files" },
        };

        /// <summary>
        /// Every secondary token this server has put on an answer.
        /// </summary>
        private readonly HashSet<string> _issuedTokens = new HashSet<string>();

        /// <summary>
        /// The requests to lease properties and call home, oldest first, as "method name status"
        /// (e.g. "POST callhome 401").
        /// </summary>
        public List<string> LeasingRequests { get; } = new List<string>();

        /// <summary>
        /// The call home payloads received, oldest first, as "user id:payload".
        /// </summary>
        public List<string> CallHomes { get; } = new List<string>();

        /// <summary>
        /// The leasing services of the discovery document.
        /// </summary>
        private static IEnumerable<XElement> LeasingServices(string baseUrl)
        {
            yield return new XElement("EndpointsService", new XAttribute("name", "leasingService"), baseUrl + "leasing/endpoints");
            yield return new XElement("EndpointsService", new XAttribute("name", "leasingSyncService"), baseUrl + "leasing/sync/endpoints");
        }

        private Answer Leasing(string[] parts, HttpListenerRequest request, string body, string baseUrl)
        {
            string name = string.Join("/", parts.Skip(1));
            if (name == "endpoints" || name == "sync/endpoints")
            {
                var endpoints = name == "endpoints" ? LeasingEndpoints : LeasingSyncEndpoints;
                return Xml(new XDocument(new XElement("endpoints",
                    endpoints.Select(e => new XElement("endpoint", new XAttribute("id", e.Key), new XElement("url", baseUrl + e.Value))))), "application/xml");
            }
            if (name != "properties" && name != "callhome")
            {
                return null;
            }

            Answer answer;
            string authorization = request.Headers["Authorization"];
            if (authorization == null && request.HttpMethod == "GET")
            {
                answer = new Answer(200);
            }
            else if (authorization == null || !authorization.StartsWith(TokenScheme, StringComparison.Ordinal)
                || !_issuedTokens.Contains(authorization.Substring(TokenScheme.Length)))
            {
                answer = new Answer(401);
            }
            else if (name == "properties")
            {
                // Each attribute of the data's leasing element is one property: true/false as a boolean, else a number.
                answer = Json(new XElement("root", new XAttribute("type", "object"),
                    new XElement("properties", new XAttribute("type", "object"),
                        _store.Element("leasing").Attributes().Select(a => new XElement(a.Name.LocalName,
                            new XAttribute("type", bool.TryParse(a.Value, out _) ? "boolean" : "number"), a.Value)))));
            }
            else
            {
                answer = CallHome(request, body);
            }
            LeasingRequests.Add(request.HttpMethod + " " + name + " " + answer.Status);
            return answer;
        }

        /// <summary>
        /// Keeps a payload that is a JSON object and answers how many call homes its user has made; 400 for any
        /// other payload.
        /// </summary>
        private Answer CallHome(HttpListenerRequest request, string body)
        {
            try
            {
                using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(body), XmlDictionaryReaderQuotas.Max))
                {
                    if ((string)XElement.Load(reader).Attribute("type") != "object")
                    {
                        return new Answer(400);
                    }
                }
            }
            catch (XmlException)
            {
                return new Answer(400);
            }
            string user = request.Headers["Obrotro-UserId"];
            CallHomes.Add(user + ":" + body);
            int count = CallHomes.Count(c => c.StartsWith(user + ":", StringComparison.Ordinal));
            return Json(new XElement("root", new XAttribute("type", "object"),
                new XElement("callHomes", new XAttribute("type", "number"), count)));
        }

        private static Answer Json(XElement json)
        {
            var output = new MemoryStream();
            using (var writer = JsonReaderWriterFactory.CreateJsonWriter(output, new UTF8Encoding(false)))
            {
                json.WriteTo(writer);
            }
            return new Answer(200, output.ToArray(), "application/json");
        }
    }
}
