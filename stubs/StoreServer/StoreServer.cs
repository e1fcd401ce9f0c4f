// Stands in for a Delivery Services store server: HTTP on 127.0.0.1, one store described by a data file
// (store.xml). Answers are worked out from the data and the request; subscriptions, sessions and recorded
// launches are kept in memory, and every answer carries a newly issued secondary token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace StoreServer
{
    /// <summary>
    /// The store stand-in. Tests start it in-process with Start(port, dataFile) and stop it with Stop.
    /// </summary>
    public partial class StoreServer
    {
        private const string Root = "/Obrotro/Store/";
        private const string TokenHeader = "X-Obrotro-SecondaryToken";

        private readonly object _lock = new object();
        private readonly Dictionary<string, Subscription> _subscriptions = new Dictionary<string, Subscription>();
        private HttpListener _listener;
        private XElement _store;
        private List<XElement> _resources;
        private List<XElement> _sessions;

        /// <summary>
        /// http://127.0.0.1:port/ once started; the discovery document is at BaseUrl + "Obrotro/Store/discovery".
        /// </summary>
        public string BaseUrl { get; private set; }

        /// <summary>
        /// The launches recorded so far, oldest first, as "resource id:transaction id".
        /// </summary>
        public List<string> RecordedLaunches { get; } = new List<string>();

        public void Start(int port, string dataFile)
        {
            _store = XElement.Load(dataFile);
            _resources = _store.Element("resources").Elements("resource").ToList();
            _sessions = _store.Element("sessions").Elements("session").ToList();
            foreach (var resource in _resources.Where(r => (string)r.Attribute("subscribed") == "true"))
            {
                _subscriptions[Id(resource)] = new Subscription(resource.Elements("property")
                    .GroupBy(p => (string)p.Attribute("key")).ToDictionary(g => g.Key, g => g.Select(p => p.Value).ToList()));
            }

            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
            _modeServer?.Stop();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                string baseUrl = "http://" + request.Url.Authority + Root;
                string path = request.Url.AbsolutePath;
                Answer answer;
                lock (_lock)
                {
                    response.AddHeader(TokenHeader, "tok-" + Guid.NewGuid().ToString("N"));
                    _issuedTokens.Add(response.Headers[TokenHeader]);
                    answer = path.StartsWith(Root, StringComparison.Ordinal)
                        ? Route(path.Substring(Root.Length), request, body, baseUrl, response)
                        : path == "/cgi/login" ? ZtnaLogin(request) : null;
                }
                answer = answer ?? new Answer(404);
                response.StatusCode = answer.Status;
                if (answer.Reason != null)
                {
                    response.AddHeader("X-Obrotro-Error-Reason", answer.Reason);
                }
                if (answer.Body != null)
                {
                    response.ContentType = answer.ContentType;
                    response.ContentLength64 = answer.Body.Length;
                    response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                }
                response.Close();
            }
            catch (Exception ex)
            {
                // The listener may have answered already (411 for a POST without Content-Length).
                Console.Error.WriteLine(ex.Message);
                try
                {
                    response.StatusCode = 500;
                    response.Close();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// Picks the answer for a path below /Obrotro/Store/; null means 404.
        /// </summary>
        private Answer Route(string path, HttpListenerRequest request, string body, string baseUrl, HttpListenerResponse response)
        {
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            bool post = request.HttpMethod == "POST";
            switch (parts.Length > 0 ? parts[0] : "")
            {
                case "discovery":
                    return Xml(DiscoveryDocument(baseUrl), "application/vnd.obrotro.discovery+xml");
                case "endpoints":
                    return Xml(EndpointsDocument(baseUrl), "application/xml");
                case "sessions" when post:
                    return Xml(SessionsDocument(baseUrl, body), "application/xml");
                case "tokens" when parts.Length > 1 && parts[1] == "validate":
                    // Nobody signs in here: the caller is the store's one user.
                    return Xml(ClaimsDocument(), "application/xml");
                case "cookies" when post:
                    return Cookies(request, response);
                case "leasing":
                    return Leasing(parts, request, body, baseUrl);
                case "sso":
                    return SsoRoute(parts, request, body, baseUrl, response);
                case "Image" when parts.Length > 2:
                    var shown = _resources.FirstOrDefault(r => Thumbprint(r) == parts[1]);
                    return shown == null ? null : new Answer(200, Png.Create(int.Parse(parts[2]), Colour(shown)), "image/png");
                case "push":
                    return PushRoute(string.Join("/", parts.Skip(1)), request, response);
                case "gacs" when post && parts.Length == 2:
                    return Gacs(parts[1], request, body);
                case "resources" when parts.Length > 1 && (parts[1] == "v1" || parts[1] == "v2"):
                    return ResourceRoute(parts, parts[1] == "v1", request, body, baseUrl);
            }
            return null;
        }

        private Answer ResourceRoute(string[] parts, bool v1, HttpListenerRequest request, string body, string baseUrl)
        {
            if (parts.Length == 2)
            {
                return Xml(v1 ? AtomFeed(baseUrl) : ResourcesDocument(baseUrl), v1 ? "application/atom+xml" : "application/vnd.obrotro.resources+xml");
            }
            var resource = _resources.FirstOrDefault(r => Id(r) == parts[2]);
            string action = string.Join("/", parts.Skip(3));
            bool post = request.HttpMethod == "POST";
            if (action == "launch/ica" || action == "launch/rade")
            {
                if (resource == null || (action == "launch/rade") != (Type(resource) == "rade"))
                {
                    return new Answer(404) { Reason = "ResourceNotFound" };
                }
                if ((string)resource.Attribute("launch") == "disabled")
                {
                    return new Answer(404) { Reason = "ResourceDisabled" };
                }
                return Xml(LaunchResult(resource, request, ResourceUrl(baseUrl, parts[1], resource, action)), "application/xml");
            }
            if (resource == null)
            {
                return null;
            }
            switch (action)
            {
                case "":
                    return Xml(new XDocument(v1 ? ResourceV1(resource, baseUrl) : ResourceV2(resource, baseUrl)), "application/xml");
                case "icon":
                    return new Answer(200, Png.Create(32, Colour(resource)), "image/png");
                case "subscription" when post:
                    return Subscribe(resource, body, v1);
                case "recordlaunch" when post:
                    RecordedLaunches.Add(Id(resource) + ":" + request.Headers["Obrotro-TransactionId"]);
                    return new Answer(204);
                case "poweroff" when post && resource.Attribute("poweroff") != null && body.Contains("machinepoweroffparams"):
                    bool off = (string)resource.Attribute("poweroff") == "success";
                    if (off)
                    {
                        _sessions.RemoveAll(x => (string)x.Attribute("resource") == Id(resource));
                    }
                    return Xml(PowerOffResult(off, (string)resource.Attribute("powerofferror")), "application/xml");
            }
            return null;
        }

        private Answer Cookies(HttpListenerRequest request, HttpListenerResponse response)
        {
            string secure = request.Headers["X-Obrotro-IsUsingHTTPS"] == "Yes" ? "; Secure" : "";
            response.Headers.Add(HttpResponseHeader.SetCookie, "ObrotroStoreSession=" + response.Headers[TokenHeader] + "; Path=/Obrotro/Store; HttpOnly" + secure);
            response.Headers.Add(HttpResponseHeader.SetCookie, "ObrotroCsrfToken=" + Guid.NewGuid().ToString("N") + "; Path=/Obrotro/Store" + secure);
            return new Answer(200);
        }

        private static string Id(XElement resource) => (string)resource.Attribute("id");

        private static string Type(XElement resource) => (string)resource.Attribute("type");

        private static string Colour(XElement resource) => (string)resource.Attribute("icon") ?? "808080";

        /// <summary>
        /// Images are addressed by a thumbprint of what they show: the resource and its colour.
        /// </summary>
        private static string Thumbprint(XElement resource)
        {
            using (var sha = System.Security.Cryptography.SHA1.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(Id(resource) + "#" + Colour(resource))).Select(b => b.ToString("x2")));
            }
        }

        private static Answer Xml(XDocument document, string contentType)
        {
            var output = new MemoryStream();
            using (var writer = XmlWriter.Create(output, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                document.Save(writer);
            }
            return new Answer(200, output.ToArray(), contentType);
        }

        private class Answer
        {
            public Answer(int status, byte[] body = null, string contentType = null)
            {
                Status = status;
                Body = body;
                ContentType = contentType;
            }

            public int Status;
            public byte[] Body;
            public string ContentType;
            public string Reason;
        }

        private class Subscription
        {
            public Subscription(Dictionary<string, List<string>> properties)
            {
                Properties = properties;
            }

            public readonly string Id = Guid.NewGuid().ToString();
            public Dictionary<string, List<string>> Properties;
        }
    }
}
