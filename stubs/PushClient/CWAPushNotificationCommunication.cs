// Stands in for the push notification client library's persistent hub connection: it connects over
// plain HTTP to the hub's events endpoints, long-polls them and raises MessageReceived for each message,
// until Disconnect or until the hub drops the connection.
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dazzle.BaseClassLibrary.IWS;

namespace Obrotro.DeliveryServices.ResourcesLib
{
    public static class CWAPushNotificationCommunication
    {
        private static readonly HttpClient Client = new HttpClient();
        private static CancellationTokenSource stop;

        public static event EventHandler<ListEventArgs> MessageReceived;

        public static event EventHandler SignalRConnectionclosed;

        /// <summary>
        /// Connects to the hub at url, sending token as the Authorization value, and returns the
        /// connection id the hub issued. Throws when the hub refuses the connection.
        /// </summary>
        public static async Task<string> ConnectAsync(string url, string token, string customerId, string instanceId)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url + "/events/connect");
            request.Headers.TryAddWithoutValidation("Authorization", token);
            request.Headers.Add("Obrotro-CustomerId", customerId);
            request.Headers.Add("Obrotro-InstanceId", instanceId);
            var response = await Client.SendAsync(request);
            response.EnsureSuccessStatusCode();
            string connectionId = await response.Content.ReadAsStringAsync();
            stop = new CancellationTokenSource();
            _ = Receive(url + "/events/poll?id=" + connectionId, stop.Token);
            return connectionId;
        }

        public static void Disconnect()
        {
            stop?.Cancel();
        }

        /// <summary>
        /// Polls until a poll fails or is cancelled, then raises SignalRConnectionclosed.
        /// </summary>
        private static async Task Receive(string pollUrl, CancellationToken cancel)
        {
            try
            {
                HttpResponseMessage response;
                while ((response = await Client.GetAsync(pollUrl, cancel)).IsSuccessStatusCode)
                {
                    // 204: nothing came within the hub's wait.
                    if (response.StatusCode == HttpStatusCode.OK && !cancel.IsCancellationRequested)
                    {
                        MessageReceived?.Invoke(null, new ListEventArgs(await response.Content.ReadAsStringAsync()));
                    }
                }
            }
            catch (Exception)
            {
                // Cancelled by Disconnect, or the hub is gone.
            }
            SignalRConnectionclosed?.Invoke(null, EventArgs.Empty);
        }
    }
}
