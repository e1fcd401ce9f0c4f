// Stands in for the store's push notification hub, below /Obrotro/Store/push/events/: a negotiate is
// answered with the token the store issues for it, a connection is accepted only with "ObrotroAuth
// <that token>" and the customer and instance it was negotiated for, and each connection is long-polled
// for the messages given to Push.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace StoreServer
{
    public partial class StoreServer
    {
        /// <summary>
        /// Negotiated tokens, each with the "customer/instance" it was issued for.
        /// </summary>
        private readonly Dictionary<string, string> _pushTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, Queue<string>> _pushConnections = new Dictionary<string, Queue<string>>();

        /// <summary>
        /// Delivers message on every open push connection; returns their ids.
        /// </summary>
        public List<string> Push(string message)
        {
            lock (_lock)
            {
                foreach (var queue in _pushConnections.Values)
                {
                    queue.Enqueue(message);
                }
                Monitor.PulseAll(_lock);
                return new List<string>(_pushConnections.Keys);
            }
        }

        private Answer PushRoute(string action, HttpListenerRequest request, HttpListenerResponse response)
        {
            string account = request.Headers["Obrotro-CustomerId"] + "/" + request.Headers["Obrotro-InstanceId"];
            string authorization = request.Headers["Authorization"] ?? "";
            bool post = request.HttpMethod == "POST";
            switch (action)
            {
                case "events/negotiate" when post:
                    _pushTokens[response.Headers[TokenHeader]] = account;
                    return new Answer(200);
                case "events/connect" when post:
                    if (!authorization.StartsWith(TokenScheme) || !_pushTokens.TryGetValue(authorization.Substring(TokenScheme.Length), out string negotiated) || negotiated != account)
                    {
                        return new Answer(401);
                    }
                    string id = Guid.NewGuid().ToString("N");
                    _pushConnections[id] = new Queue<string>();
                    return new Answer(200, Encoding.UTF8.GetBytes(id), "text/plain");
                case "events/poll" when _pushConnections.TryGetValue(request.QueryString["id"] ?? "", out var queue):
                    if (queue.Count == 0)
                    {
                        Monitor.Wait(_lock, 1000); // lets go of the lock until Push or a second passes
                    }
                    return queue.Count == 0 ? new Answer(204) : new Answer(200, Encoding.UTF8.GetBytes(queue.Dequeue()), "text/plain; charset=utf-8");
            }
            return null;
        }
    }
}
