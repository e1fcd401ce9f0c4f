// Stands in for the GACS service, which gives the app the settings an admin set for a store: it answers
// the settings in the store's <gacs> element of store.xml for the store the request names, before sign-in
// at gacs/public and after it at gacs/private, which takes only a secondary token this store issued.
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// The GACS requests so far, oldest first, as the endpoint ("public" or "private") and the status answered.
        /// </summary>
        public List<string> GacsRequests { get; } = new List<string>();

        /// <summary>
        /// The body is the app's store information JSON; the answer names its StoreId, says whether the store's
        /// settings need sign-in and holds them: those without auth="post" only, unless signed in.
        /// </summary>
        private Answer Gacs(string endpoint, HttpListenerRequest request, string body)
        {
            if (endpoint != "public" && endpoint != "private")
            {
                return null;
            }
            bool signedIn = _issuedTokens.Contains(request.Headers["Authorization"] ?? "");
            bool refused = endpoint == "private" && !signedIn;
            GacsRequests.Add(endpoint + " " + (refused ? 401 : 200));
            if (refused)
            {
                return new Answer(401);
            }

            XElement storeInformation;
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(body), XmlDictionaryReaderQuotas.Max))
            {
                storeInformation = XElement.Load(reader);
            }
            XElement gacs = _store.Element("gacs");
            var settings = new XElement("root", new XAttribute("type", "object"),
                new XElement("storeId", (string)storeInformation.Element("StoreId")),
                new XElement("requiresClientAuthentication", (string)gacs.Attribute("requiresClientAuthentication")),
                new XElement("settings", new XAttribute("type", "object"), gacs.Elements("setting")
                    .Where(s => endpoint == "private" || (string)s.Attribute("auth") != "post")
                    .Select(s => new XElement((string)s.Attribute("name"), s.Value))));
            return Json(settings);
        }
    }
}
