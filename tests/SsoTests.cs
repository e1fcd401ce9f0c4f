/*
 * Tests the two single sign-on providers and several DeliveryServicesSet calls against the test
 * store server. The constructor builds a fresh provider and refreshes its resources before it
 * takes the services set. Token requests succeed when the auth domain matches the signed-in user's
 * domain: "demo.example" yields the user name "DEMO\alice" and a token starting "tok-". Any other
 * domain gets an error code and NoToken. Other tests check cookies, AJAX echoes, a saved image,
 * the analytics token and log server answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Model;
using Obrotro.Workspace.Client.SDK;
using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// Tokens, cookies, AJAX and single sign-on of a Provider that ProviderFactory builds, against
    /// the store stand-in. The stand-in signs in the auth domain of its user's UPN.
    /// </summary>
    public class SsoTests : IClassFixture<StoreFixture>
    {
        /// <summary>
        /// The error text both SSO providers are expected to report when the store gives no token.
        /// </summary>
        private const string NoToken = "DSAuth Token is not available at this time";

        private readonly StoreFixture store;
        private readonly Provider provider;
        private readonly DeliveryServicesSet services;

        public SsoTests(StoreFixture store)
        {
            this.store = store;
            provider = store.NewProvider();
            // xUnit builds a new instance for each test, so every test gets its own provider,
            // refreshed before its services set is fetched.
            StoreFixture.Refresh(provider);
            services = provider.GetServices<DeliveryServicesSet>();
        }

        private string Sso(string path) => store.Server.BaseUrl + "Obrotro/Store/sso/" + path;

        [Fact]
        public void CemSsoSendsTheModeServersTokenAndTheUserOrCode5()
        {
            // The host names this machine; the stand-in serves the mode URL there over TLS.
            Environment.SetEnvironmentVariable("OBROTRO_TRUSTED_CERTIFICATE", store.Server.ServeMode(Environment.MachineName));
            var message = new STFMessage();
            string token = null;
            new CemSsoProvider(new CemData { AuthDomain = "demo.example", CemFqdn = Environment.MachineName }, provider.RegistryConfig, services)
                .SendCemInformation(ref message, ref token);

            Assert.Equal(0, message.ErrCode);
            Assert.StartsWith("tok-", token);
            Assert.Equal(token, message.SecondaryToken);
            Assert.Equal("DEMO\\alice", message.UserName);

            message = new STFMessage();
            token = null;
            // With a domain the store does not sign in, the result is error code 5 and NoToken,
            // and the ref token stays null.
            new CemSsoProvider(new CemData { AuthDomain = "other.example", CemFqdn = Environment.MachineName }, provider.RegistryConfig, services)
                .SendCemInformation(ref message, ref token);
            Assert.Equal(5, message.ErrCode);
            Assert.Equal(NoToken, message.ErrMsg);
            Assert.Null(token);
        }

        [Fact]
        public void ZtnaSsoSendsTheLoginsTokenAndTheUserOrAccessDenied()
        {
            string fqdn = store.Server.BaseUrl.TrimEnd('/');
            var ztna = new ZTNASSOProvider(provider.RegistryConfig, services) { AuthDomain = "demo.example", Fqdn = fqdn };
            var message = new SsoIPCMessage();
            string token = null;
            ztna.FillSSOInformation(ref message, ref token);

            Assert.Equal((int)SsoIPCMessage.Status.NoError, message.ErrorCode);
            Assert.StartsWith("tok-", token);
            Assert.Equal(token, message.SecondaryToken);
            Assert.Equal(fqdn + "/cgi/login", message.Address);
            Assert.Equal("demo.example", message.Data);
            Assert.Equal("DEMO\\alice", message.UserName);

            // The same provider object is reused with only the domain changed, which shows that
            // the domain is read on each call. A mismatch maps to the AccessDenied status.
            ztna.AuthDomain = "other.example";
            message = new SsoIPCMessage();
            token = null;
            ztna.FillSSOInformation(ref message, ref token);
            Assert.Equal((int)SsoIPCMessage.Status.AccessDenied, message.ErrorCode);
            Assert.Equal(NoToken, message.ErrorMessage);
        }

        [Fact]
        public void CookiesComeFromTheSetCookieHeadersAndA401WithoutCredentialUiIsReturned()
        {
            // With false as the first argument, a refusal comes back as a status (CredentialsError
            // at 165). With true, the same refusal throws CommsError, as the test checks at 167.
            var ngs = services.GetNgsCookieFromEndPoints(false, provider.FriendlyName, new Uri(Sso("ngscookie")), false, store.DiscoveryUrl);
            Assert.StartsWith("NGSSESSION=", ngs.ngsCookie);

            // The cookies URL comes from the registry config that the refresh filled in.
            var cookies = services.GetStoreCookies(false, provider.FriendlyName, new Uri(provider.RegistryConfig.GetCookiesUrl)).Cookies;
            Assert.Contains(cookies, c => c.StartsWith("ObrotroStoreSession=tok-"));
            Assert.Contains(cookies, c => c.StartsWith("ObrotroCsrfToken="));

            // The stand-in gives NGS cookies only for a workspace at its own host.
            var denied = services.GetNgsCookieFromEndPoints(false, provider.FriendlyName, new Uri(Sso("ngscookie")), false, "https://elsewhere.example/");
            Assert.Equal(ResponseStatus.CredentialsError, denied.Status);
            Assert.Null(denied.ngsCookie);
            Assert.Throws<CommsError>(() => services.GetNgsCookieFromEndPoints(true, provider.FriendlyName, new Uri(Sso("ngscookie")), false, "https://elsewhere.example/"));
        }

        [Fact]
        public async Task AjaxGetAndPostReturnTheAnswerAndAnImageIsSavedAsAFile()
        {
            // Asking for text/plain makes the server echo the method, path and query, a newline,
            // then the request body.
            var text = new Dictionary<string, string> { { "Accept", "text/plain" } };
            var get = await services.SendAndReceiveAsync(false, new Uri(Sso("ajax?page=1")), text, null, "get", null);
            // "get" was passed in lower case, yet the server saw "GET". The request has no body,
            // so nothing follows the newline.
            Assert.Equal("GET /Obrotro/Store/sso/ajax?page=1\n", get.ResponseBody);
            var post = await services.SendAndReceiveAsyncWithToken(false, new Uri(Sso("ajax")), text, "name=alice", "POST", null);
            Assert.Equal("POST /Obrotro/Store/sso/ajax\nname=alice", post.ResponseBody);

            // WebStoreDirectory is a process-wide setting. It is pointed at a unique temporary
            // directory here, and the finally block restores the old value.
            string directory = Config.WebStoreDirectory;
            Config.WebStoreDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                // Asking for image/png with the name "logo" saves the image as logo.png in
                // WebStoreDirectory and returns that file name as the body. The check below reads
                // bytes 1 to 3, where a PNG signature holds "PNG".
                var image = await services.SendAndReceiveAsync(false, new Uri(Sso("ajax?size=24")), new Dictionary<string, string> { { "Accept", "image/png" } }, null, "GET", "logo");
                Assert.Equal("logo.png", image.ResponseBody);
                Assert.Equal("PNG", Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(Config.WebStoreDirectory, "logo.png")), 1, 3));
            }
            finally
            {
                // The directory is deleted recursively before the setting is restored, while its
                // path is still known.
                Directory.Delete(Config.WebStoreDirectory, true);
                Config.WebStoreDirectory = directory;
            }
        }

        [Fact]
        public void AnalyticsTokenAndLogServerAnswersAreRead()
        {
            var analytics = services.GetAnalyticsServiceTokenInfo(false, provider.FriendlyName, new Uri(Sso("analyticstoken")));
            Assert.Contains("<user>DEMO\\alice</user>", analytics.DocXmlString);

            // An empty gateway is returned as an empty string, not null.
            var log = services.GetLogServerInfo(false, Sso("logticket"));
            Assert.Equal(store.Server.BaseUrl + "Obrotro/Store/logs", log.LogServerUrl);
            Assert.StartsWith("STA", log.StaTicket);
            Assert.Equal(string.Empty, log.GatewayUrl);

            // The request is built directly to check that AddParameter writes each parameter as a
            // property element into Content.
            var ticketRequest = new CtxLogTicketServerRequest(Sso("logticket"), false);
            ticketRequest.AddParameter("Version", "2");
            Assert.Contains("<property key=\"Version\" value=\"2\" />", ticketRequest.Content);
        }
    }
}
