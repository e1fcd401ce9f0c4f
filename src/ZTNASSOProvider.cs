/*
 * Obtains a secondary token for single sign-on by POSTing to the gateway's /cgi/login endpoint
 * with the auth domain in a header. It then fills an SsoIPCMessage with either the token details
 * or an error. Fqdn and AuthDomain must be set before FillSSOInformation, since they form the URL,
 * the header and the message data.
 */
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.Logger;
using Obrotro.Workspace.Client.SDK;
using System;

namespace Dazzle.DeliveryServicesClient
{
    public class ZTNASSOProvider : ISSOProvider
    {
        private readonly IProviderConfig _config;
        private readonly ITokenService _tokenservice;
        public string AuthDomain { get; set; }

        public string Fqdn { get; set; }

        public ZTNASSOProvider(IProviderConfig config, ITokenService service)
        {
            _config = config;
            _tokenservice = service;
        }

        private DeliveryServices.Responses.DSWebResponse GetSecondaryToken(string url, ref string secondaryToken)
        {
            DSWebRequest httpRequest = new DSWebRequest(new Uri(url));
            httpRequest.Method = HttpMethod.POST;
            // The header is added as a single "name:value" string, and a null AuthDomain gives an
            // empty value.
            httpRequest.Headers.Add(string.Format("X-Obrotro-Athena-Auth-Domain:{0}", AuthDomain));
            return _tokenservice.GetSecondaryToken(httpRequest, false, ref secondaryToken);
        }

        public void FillSSOInformation(ref SsoIPCMessage sfMsg, ref string secondaryToken)
        {
            var dsWebResponse = GetSecondaryToken(string.Format("{0}/cgi/login", Fqdn), ref secondaryToken);
            // Success is judged only by whether a non-blank token came back, not by the response
            // status.
            var fetchSuccess = !string.IsNullOrWhiteSpace(secondaryToken);
            Tracer.Launch.Trace($"Is secondary token fetched successfully: {fetchSuccess}");
            if (fetchSuccess)
            {
                sfMsg.ErrorMessage = "Success";
                sfMsg.ErrorCode = (int)SsoIPCMessage.Status.NoError;
                sfMsg.Address = string.Format("{0}/cgi/login", Fqdn);
                sfMsg.SecondaryToken = secondaryToken;
                sfMsg.Data = AuthDomain;
                // The user name comes from the token service's user info for the configured
                // friendly name and validation URL. Any null along that chain yields an empty
                // string.
                sfMsg.UserName = _tokenservice?.GetUserInfo(false, _config.FriendlyName, new Uri(_config.TokenValidationUrl))?.UserName ?? string.Empty;
            }
            else
            {
                sfMsg.ErrorMessage = dsWebResponse?.AmException != null ? dsWebResponse.AmException.Message : "DSAuth Token is not available at this time";
                // AccessDenied means a response arrived without a token; a null response is
                // reported as InternalServerError.
                sfMsg.ErrorCode = dsWebResponse != null ? (int)SsoIPCMessage.Status.AccessDenied : (int)SsoIPCMessage.Status.InternalServerError;
            }
        }
    }
}
