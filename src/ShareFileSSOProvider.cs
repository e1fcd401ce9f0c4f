/*
 * Builds ShareFile SSO details into an STFMessage. It takes the auth domain from the SSO address,
 * appends it as an AD query to the ShareFile URL and POSTs that URL through the token service to
 * get a secondary token. If a token comes back, it fills in the address, token, SSO data, display
 * name and user name. SendLoggedInUserInformation fills in only the SSO data and user name, and it
 * always reports success.
 */
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.Logger;
using Dazzle.Model;
using System;

namespace Dazzle.DeliveryServicesClient
{
    internal class ShareFileSSOProvider
    {
        private ShareFileData _shareFileData;
        private readonly string _logPrefix;
        private readonly IProvider _parentProvider;
        private IProviderConfig _config;
        private UserInfo _userInfo;

        private readonly ITokenService services;

        public ShareFileSSOProvider(ShareFileData shareFileData, IProviderConfig config, UserInfo userInfo, ITokenService dservices, string logPrefix,
            IProvider provider)
        {
            _shareFileData = shareFileData;
            _config = config;
            _userInfo = userInfo;
            services = dservices;
            _logPrefix = logPrefix;
            _parentProvider = provider;
        }


        /// <summary>
        /// An empty URL gives null with no request sent, and secondaryToken stays null.
        /// </summary>
        private DSWebResponse GetOneTimeToken(string url, out string secondaryToken)
        {
            secondaryToken = null;

            if (!string.IsNullOrEmpty(url))
            {
                DSWebRequest sfSsoRequest = new(new Uri(url));
                sfSsoRequest.Method = HttpMethod.POST;
                return services.SendReceiveWithToken(sfSsoRequest, true, ref secondaryToken);
            }
            else
            {
                return null;
            }
        }

        private static string GetAuthDomainValue(string url)
        {
            string prelaunchAD = "prelaunch?AD=";
            string adValue = "";

            int index = url.IndexOf(prelaunchAD, StringComparison.Ordinal);
            if (index != -1)
            {
                adValue = url[(index + prelaunchAD.Length)..];
            }

            return adValue;
        }

        public void SendShareFileInformation(ref STFMessage sfmsg)
        {
            string tempToken = null;
            string auth_domain = GetAuthDomainValue(_shareFileData.m_ssoAddressUrl.ToString());
            string url = _shareFileData.m_Url.ToString();
            url += "?AD=";
            url += auth_domain;

            DSWebResponse SfResponse = GetOneTimeToken(url, out tempToken);

            // Success depends on whether a token came back, not on the response status.
            if (!string.IsNullOrEmpty(tempToken))
            {
                string displayName = "";
                string username = "";
                if (_userInfo != null)
                {
                    // A null or empty display name becomes "", as does a missing user info object.
                    displayName = string.IsNullOrEmpty(_userInfo.DisplayName) ? "" : _userInfo.DisplayName;
                }

                sfmsg.Address = _config.WebStoreUrl;
                sfmsg.ErrMsg = "Success";
                sfmsg.ErrCode = 0;
                sfmsg.SecondaryToken = tempToken;
                sfmsg.ShareFileData = _shareFileData.m_ssoData;
                sfmsg.DisplayName = displayName;

                if (services != null)
                {
                    // Looks up the user name through TokenValidationUrl, which must be an absolute
                    // URI.
                    username = services.GetUserInfo(false, _config.FriendlyName, new Uri(_config.TokenValidationUrl)).UserName;
                }

                sfmsg.UserName = username;
            }
            else
            {
                // If a response exists but gave no token, the message uses that response's
                // exception text and code 5. If there is no response at all, it uses code 2.
                sfmsg.ErrMsg = SfResponse != null ? SfResponse.AmException.Message : "DSAuth Token is not available at this time";
                sfmsg.ErrCode = SfResponse != null ? 5 : 0x2;
            }
        }

        public void SendLoggedInUserInformation(ref STFMessage sfmsg)
        {
            try
            {
                sfmsg.ShareFileData = _shareFileData.m_ssoData;
                var response = services.GetUserInfo(false, _config.FriendlyName, new Uri(_config.TokenValidationUrl));

                if (response != null)
                {
                    sfmsg.UserName = response.UserName;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. The message still reports success below, and UserName
                // may be left unset.
                Tracer.DServices.Error("Unknown exception occur inside SendLoggedInUserInformation {0}", ex.Message.ToString());
            }
            sfmsg.ErrMsg = "Success";
            sfmsg.ErrCode = 0;
        }
    }
}
