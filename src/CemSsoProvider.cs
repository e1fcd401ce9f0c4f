/*
 * Requests an auth token from a CEM server and records the result on an STFMessage.
 * SendCemInformation builds the URL from the CEM FQDN on port 8443. GetDsAuthToken sends a GET
 * with an auth-domain header through the token service, which may fill secondaryToken by
 * reference. The message is then marked successful, with the token and user name, or failed: error
 * code 5 when a response came back without a token, and 2 when there was no response at all.
 */
using Dazzle.Model;
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;

namespace Dazzle.DeliveryServicesClient
{
    public class CemSsoProvider
    {
        private readonly CemData _cemSsoData;
        private readonly IProviderConfig _config;
        private readonly ITokenService _dservices;

        public CemSsoProvider(CemData cemData, IProviderConfig config, ITokenService dservices)
        {
            _cemSsoData = cemData;
            _config = config;
            _dservices = dservices;
        }

        /// <summary>
        /// Sends nothing and returns null when url is null or empty, which leaves secondaryToken as
        /// the caller passed it.
        /// </summary>
        private Dazzle.DeliveryServicesClient.DeliveryServices.Responses.DSWebResponse GetDsAuthToken(string url, ref string secondaryToken)
        {
            if (!string.IsNullOrEmpty(url))
            {
                DSWebRequest request = new DSWebRequest(new Uri(url));
                request.Method = DeliveryServices.HttpMethod.GET;
                request.Headers.Add(string.Format("X-Obrotro-Athena-Auth-Domain:{0}", this._cemSsoData.AuthDomain));

                return this._dservices.SendReceiveWithToken(request, true, ref secondaryToken);
            }

            return null;
        }

        public void SendCemInformation(ref STFMessage sfmsg, ref string secondaryToken)
        {
            Dazzle.DeliveryServicesClient.DeliveryServices.Responses.DSWebResponse response = GetDsAuthToken(string.Format("https://{0}:8443/Obrotro/Workspace/v1/Mode", this._cemSsoData.CemFqdn), ref secondaryToken);
            // Success depends on the token, not on the response, so a token already in
            // secondaryToken before the call also counts as success.
            if (!string.IsNullOrEmpty(secondaryToken))
            {
                sfmsg.ErrMsg = "Success";
                sfmsg.ErrCode = 0;

                sfmsg.SecondaryToken = secondaryToken;
                sfmsg.ShareFileData = null;
                // Falls back to an empty user name when the token service is null or GetUserInfo
                // returns null.
                sfmsg.UserName = _dservices?.GetUserInfo(false, _config.FriendlyName, new Uri(_config.TokenValidationUrl))?.UserName ?? string.Empty;
            }
            else
            {
                sfmsg.ErrMsg = response != null && response.AmException != null ? response.AmException.Message : "DSAuth Token is not available at this time";
                // For example, an empty URL gives a null response and so code 2 with the default
                // message.
                sfmsg.ErrCode = response != null ? 5 : 2 ;
            }
        }
    }
}
