/*
 * Opens and closes a push-notification connection for a user and passes incoming messages to a
 * toast handler. CreatePushNotificationConnection first POSTs to the hub URL plus
 * /events/negotiate through the token service. On 200 OK, it connects with the token that came
 * back. The shared communication class's message and closed events are subscribed only while the
 * static handler is still null, and every message is shown through that static handler.
 */
using Dazzle.BaseClassLibrary.IWS;
using Dazzle.Logger;
using System;
using System.Net;
using System.Threading.Tasks;
using static Dazzle.Logger.Tracer;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Obrotro.DeliveryServices.ResourcesLib;

namespace Dazzle.DeliveryServicesClient
{
    public class PushNotificationHandler
    {
        private const string signalRConnectNegotiate = "/events/negotiate";
        public bool SignalRConnected;
        IDeliveryServicesProvider provider;
        public string ConnectionID
        {
            get;
            set;
        }
        /// <summary>
        /// Static, so it is shared by every instance; its null check decides whether the events
        /// still need subscribing.
        /// </summary>
        public static PushNotificationController.IWSToastHandler PushNotificationandler
        {
            get;
            set;
        }
        public PushNotificationHandler(IDeliveryServicesProvider provider)
        {
            // Runs before provider is stored, because the subscription step does not use the
            // provider.
            InitializeOtherComponents();
            this.provider = provider;
        }

        private void InitializeOtherComponents()
        {
            try
            {
                // Without this guard, each new instance would add another subscription, and one
                // message would then show several toasts.
                if (PushNotificationandler == null)
                {
                    PushNotificationandler = PushNotificationController.IWSToastHandler.Instance;
                    CWAPushNotificationCommunication.MessageReceived += SignalR_MessageReceived;
                    CWAPushNotificationCommunication.SignalRConnectionclosed += CWAPushNotificationCommunication_SignalRConnectionclosed;
                }
            }
            catch(Exception e)
            {
                Tracer.DServices.Error(e, "Failed in PushNotification:");
            }
        }

        void CWAPushNotificationCommunication_SignalRConnectionclosed(object sender, EventArgs e)
        {
            DServices.Trace("SignalR Connection Close completed.");
        }

        private DSWebResponse GetPushNotificationConnectionEndPoint(string url, string userId, out string secondaryToken)
        {
            DServices.Trace("Inside GetPushNotificationConnectionEndPoint");
            // Cleared first so that an empty url leaves the token null.
            secondaryToken = null;
            if (!string.IsNullOrEmpty(url))
            {
                url = url + PushNotificationHandler.signalRConnectNegotiate;
                DSWebRequest request = new DSWebRequest(new Uri(url));
                request.Headers.Add("Obrotro-CustomerId", provider.GetProperty(Model.Config.propertyCustomerId));
                request.Headers.Add("Obrotro-InstanceId", provider.GetProperty(Model.Config.propertyStoreGuid));
                request.Headers.Add("Obrotro-UserId", userId);
                request.Method = HttpMethod.POST;
                // The token is passed by ref so the token service can hand one back. The result is
                // null when no ITokenService is available, and the caller treats that like a
                // failed status.
                return provider.GetServices<ITokenService>()?.SendReceiveWithToken(request, false, ref secondaryToken);
            }

            return null;
        }

        public async Task<string> CreatePushNotificationConnection(string userId, string SignalRHubConnectionEndPoint)
        {
            string connectionId = string.Empty;
            try
            {
                string token;
                var response = GetPushNotificationConnectionEndPoint(SignalRHubConnectionEndPoint, userId, out token);
                // A null response or any status other than 200 leaves connectionId empty.
                if (response?.Status == HttpStatusCode.OK)
                {
                    // The connection expects the token prefixed with the ObrotroAuth scheme name
                    // and a space.
                    string fixedToken = "ObrotroAuth " + token;
                    connectionId = await CheckAndCreatePresistentConnection(SignalRHubConnectionEndPoint, fixedToken);
                }
                else
                {
                    DServices.Trace($"GetPushNotificationConnectionEndPoint status is {response?.Status}");
                }
            }
            catch (Exception e)
            {
                DServices.Trace("Exception occur while Getting PushNotification connection End Point  " + e.ToString());
            }

            // Failures handled in this method give an empty string, not null.
            return connectionId;
        }

        private async Task<string> CheckAndCreatePresistentConnection(string url, string token)
        {
            try
            {
                // The customer and instance values are read from the provider again at connect
                // time, not taken from the negotiate request.
                return await CWAPushNotificationCommunication.ConnectAsync(url, token, provider.GetProperty(Model.Config.propertyCustomerId), provider.GetProperty(Model.Config.propertyStoreGuid));
            }
            catch (Exception e)
            {
                // A failed connect is logged and turned into an empty id, so the outer catch never
                // sees it.
                DServices.Trace("Exception occur while createing the PushNotification connection " + e.ToString());
                return string.Empty;
            }
        }

        private void SignalR_MessageReceived(object sender, ListEventArgs e)
        {
            // The toast is started before the trace is written, and the handler does not wait for
            // it to finish.
            NotificationReceived(e.Data.ToString());
            DServices.Trace("Push notification Message Received.");
        }

        /// <summary>
        /// Async void lets the event handler fire without waiting; an exception from
        /// ShowNotification is not caught in this method.
        /// </summary>
        private static async void NotificationReceived(string processMessage)
        {
            await PushNotificationandler.ShowNotification(processMessage);
        }

        public void CloseSignalRConnection()
        {
            // Local state is cleared before the shared connection, which every instance uses, is
            // told to disconnect.
            this.ConnectionID = string.Empty;
            this.SignalRConnected = false;
            CWAPushNotificationCommunication.Disconnect();
        }
    }
}
