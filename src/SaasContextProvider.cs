/*
 * Gets an NGS cookie by POSTing to the SSO URL with the auth-domain header and content body
 * through the shared DeliveryServicesSet, then writes the outcome into a CBMessage. The caller
 * must set ssoUrl, contentUrl and AuthDomain before calling. SendSaasContextInformation asks for
 * the cookie only when ssoUrl is non-empty.
 */
using System;
using System.Net;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    internal class SaasContextProvider
    {
        private readonly string _logPrefix;
        public string NgsPolicyUrl { get; set; }
        public string StoreId { get; set; }
        public string AuthDomain { get; set; }
        public string ssoUrl { get; set; }
        public string contentUrl { get; set; }
        private readonly DeliveryServicesSet services;

        public SaasContextProvider(DeliveryServicesSet dservices, string logPrefix)
        {
            services = dservices;
            _logPrefix = logPrefix;
        }

        /// <summary>
        /// ngsCookie is assigned only on an OK status; on any other status the caller's value is
        /// left as it was. The token filled in by the send is not used.
        /// </summary>
        public HttpStatusCode GetNgsCookie(bool allowCredUI, ref string ngsCookie)
        {
            string tempToken = null;

            // ssoUrl must be an absolute URI. The callers here only check that it is not empty.
            DSWebRequest oneTimeTokenRequest = new(new Uri(ssoUrl));
            oneTimeTokenRequest.Method = HttpMethod.POST;
            oneTimeTokenRequest.Content = contentUrl;
            // The header is added as one "name:value" string.
            oneTimeTokenRequest.Headers.Add("X-Obrotro-Athena-Auth-Domain:" + AuthDomain);

            DSWebResponse dsWebResponse = services.SendReceiveWithToken(oneTimeTokenRequest, allowCredUI, ref tempToken);

            if (dsWebResponse.Status == HttpStatusCode.OK)
            {
                var httpHeaderResponse = dsWebResponse.GetAllHeaders();
                ngsCookie = CookieHandler.ExtractNgsCookie(httpHeaderResponse);
            }
            else
            {
                Tracer.DServices.Error("GetNgsCookie failed with status code {0}", dsWebResponse.Status);
            }

            return dsWebResponse.Status;
        }

        public void SendSaasContextInformation(ref CBMessage sfmsg, bool allowCredUI)
        {
            if (!string.IsNullOrEmpty(ssoUrl))
            {
                // The cookie is written straight into the message field by reference.
                if (GetNgsCookie(allowCredUI, ref sfmsg.NgsCookie) == HttpStatusCode.OK)
                {
                    sfmsg.ErrMsg = "Success";
                    sfmsg.ErrCode = 0;
                }
                else
                {
                    // Any status other than OK gives code 2. A missing SSO URL gives code 9.
                    sfmsg.ErrMsg = "Authman not responded";
                    sfmsg.ErrCode = 0x2;
                }
            }
            else
            {
                sfmsg.ErrMsg = "SSO data entitle";
                sfmsg.ErrCode = 9;
            }
        }
    }
}
