using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.Model;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;
using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// Providers that ProviderFactory builds, against the store stand-in. Each test uses resources
    /// no other test changes, or puts back what it changes.
    /// </summary>
    public class ProviderTests : IClassFixture<StoreFixture>
    {
        private readonly StoreFixture store;

        public ProviderTests(StoreFixture store)
        {
            this.store = store;
        }

        [Fact]
        public void ValidateURLEnteredByUserChecksTheFormatOfflineAndTheStoreOnline()
        {
            var factory = ProviderFactory.Static;

            // With false only the format is checked, which gives Valid rather than Success, and
            // the base URL still maps to the store's discovery URL.
            Assert.Equal(ValidateURLStatus.Valid, factory.ValidateURLEnteredByUser(store.Server.BaseUrl, out string offline, false));
            Assert.Equal(store.DiscoveryUrl, offline);
            // A URL to a file under the store and a non-HTTP scheme are both rejected.
            Assert.Equal(ValidateURLStatus.InvalidUrl, factory.ValidateURLEnteredByUser(store.Server.BaseUrl + "config.xml", out _, false));
            Assert.Equal(ValidateURLStatus.InvalidUrl, factory.ValidateURLEnteredByUser("ftp://127.0.0.1/Obrotro/Store", out _, false));

            // With true the store is contacted; a port with nothing listening gives a
            // communications problem.
            Assert.Equal(ValidateURLStatus.Success, factory.ValidateURLEnteredByUser(store.Server.BaseUrl, out string online, true));
            Assert.Equal(store.DiscoveryUrl, online);
            Assert.Equal(ValidateURLStatus.Error_URL_CommunicationsProblem, factory.ValidateURLEnteredByUser("http://127.0.0.1:" + LoopbackServer.FreePort() + "/", out _, true));
        }

        [Fact]
        public void CreateWritesTheAccountUniquelyAndLoadReadsItBack()
        {
            using (var parent = store.Stores.CreateSubKey("Create"))
            {
                ProviderFactory.Static.Create(store, parent, "Work", store.DiscoveryUrl, string.Empty);
                // The same friendly name is used twice, so the second account gets the key Work1,
                // compared without case.
                var second = (Provider)ProviderFactory.Static.Create(store, parent, "Work", store.DiscoveryUrl, string.Empty);
                using (var key = parent.OpenSubKey("Work1"))
                using (var other = parent.CreateSubKey("Other"))
                {
                    // A key of another type, for which Load must return null.
                    other.SetValue("type", "CustomPortal");

                    Assert.Equal("Work1", second.ID, ignoreCase: true);
                    // The registry values written are the type, the friendly name and the config
                    // URL.
                    Assert.Equal(new object[] { "DS", "Work", store.DiscoveryUrl }, new[] { key.GetValue("type"), key.GetValue("FriendlyName"), key.GetValue("ConfigUrl") });
                    var loaded = (Provider)ProviderFactory.Static.Load(store, key);
                    Assert.Equal(new[] { second.ID, "Work", store.DiscoveryUrl }, new[] { loaded.ID, loaded.FriendlyName, loaded.ConfigURL });
                    Assert.Null(ProviderFactory.Static.Load(store, other));
                }
            }
        }

        [Theory]
        [InlineData("Obrotro/Store/discovery", "Obrotro/Store/resources/v2")]
        [InlineData("Obrotro/Store/resources/v1", null)]
        public void RefreshResourcesListsTheStoresResourcesWithTheUsersSubscriptions(string path, string endpoint)
        {
            // The discovery path leads to the v2 resources endpoint, which is saved. Pointing at
            // the v1 resources URL directly leaves ResourcesUrl null.
            var provider = store.NewProvider(store.Server.BaseUrl + path);
            var resources = StoreFixture.Refresh(provider);

            Assert.Equal(endpoint == null ? null : store.Server.BaseUrl + endpoint, provider.RegistryConfig.ResourcesUrl);
            var data = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store.xml")).Element("resources").Elements("resource").ToList();
            Assert.Equal(data.Select(r => (string)r.Attribute("id")).OrderBy(id => id), resources.Keys.OrderBy(id => id));
            // Each resource's subscription state follows its subscribed attribute in store.xml.
            Assert.All(data, r => Assert.Equal((string)r.Attribute("subscribed") == "true", resources[(string)r.Attribute("id")].State.IsLogicallySubscribed()));
            Assert.Equal(ResourceType.Desktop, resources["Desktops.Win10"].ResourceType);
            Assert.Equal(ResourceType.Application, resources["Farm1.Notepad"].ResourceType);
        }

        [Fact]
        public void RefreshResourceUpdatesOneAndImagesAndIconsAreTheStoresPngs()
        {
            var provider = store.NewProvider();
            var notepad = StoreFixture.Refresh(provider)["Farm1.Notepad"];
            // Changed locally, so the refresh can be seen to bring back the store's name.
            notepad.FriendlyName = "Stale";

            provider.RefreshResource(notepad, false);

            Assert.Equal("Notepad", notepad.FriendlyName);
            using (var web = new WebClient())
            {
                // Image and icon bytes must equal what the store serves at the same URLs; the
                // image size is appended as a path segment.
                Assert.Equal(web.DownloadData(notepad.BaseImageUrl + "/48"), provider.GetImage(notepad, 48));
                Assert.Equal(web.DownloadData(notepad.IconUrl), provider.GetIcon(notepad, false));
            }
        }

        [Fact]
        public void SubscribeUnsubscribeAndDisplayOrderChangeTheStoresState()
        {
            var provider = store.NewProvider();
            var resources = StoreFixture.Refresh(provider);
            Resource legacy = resources["Farm1.Legacy"], word = resources["Farm1.Word"];

            // Subscribed and then unsubscribed, so Farm1.Legacy is left unsubscribed.
            provider.Subscribe(legacy, new SubscriptionData(), false);
            Assert.Equal(ServerSubscriptionState.Subscribed, StoreFixture.Refresh(provider)["Farm1.Legacy"].ServerState);
            provider.Unsubscribe(legacy, false);
            Assert.Equal(ServerSubscriptionState.Unsubscribed, StoreFixture.Refresh(provider)["Farm1.Legacy"].ServerState);

            word.ServerSideDisplayOrder = 7;
            provider.SetServerDisplayOrder(word, false);
            Assert.Equal(7, StoreFixture.Refresh(provider)["Farm1.Word"].ServerSideDisplayOrder);
            // Set back to 2 after the check.
            word.ServerSideDisplayOrder = 2;
            provider.SetServerDisplayOrder(word, false);

            legacy.ServerSideDisplayOrder = 1;
            var conflict = Assert.Throws<CommsError>(() => provider.SetServerDisplayOrder(legacy, false));
            Assert.Equal(ErrorType.RuntimeAuthorizationFailure, conflict.ErrorType);
        }

        [Fact]
        public void GetICAFileLaunchesRetriesAndFailsAsTheStoreSays()
        {
            var provider = store.NewProvider();
            var resources = StoreFixture.Refresh(provider);
            string Launch(string id, string retryUrl = null) => provider.GetICAFile(resources[id].IcaLaunchUrl.ToString(), retryUrl, false, out _, false, "tx-" + id);

            Assert.Contains("InitialProgram=#Notepad", Launch("Farm1.Notepad"));
            Assert.Contains("Farm1.Notepad:tx-Farm1.Notepad", store.Server.RecordedLaunches);

            // The first Calculator launch is told to retry after 1 to 2 seconds. The retry key is
            // the launch URL with attempt=2, and passing it on the next launch gets the ICA file.
            var retry = Assert.Throws<RetryException>(() => Launch("Farm1.Calculator"));
            Assert.InRange(retry.retrySpan.TotalSeconds, 1, 2);
            Assert.Equal(resources["Farm1.Calculator"].IcaLaunchUrl + "?attempt=2", retry.retryKey);
            Assert.Contains("InitialProgram=#Calculator", Launch("Farm1.Calculator", retry.retryKey));

            // Paint and Word launches fail with the session-limit and no-VDA-connection errors.
            Assert.Equal(ErrorType.SessionActivationFailureSessionLimitReached, Assert.Throws<CommsError>(() => Launch("Farm1.Paint")).ErrorType);
            Assert.Equal(ErrorType.SessionActivationFailureNoConnectionToVda, Assert.Throws<CommsError>(() => Launch("Farm1.Word")).ErrorType);
        }

        [Fact]
        public void GetRadFileReturnsTheRadeFile()
        {
            var provider = store.NewProvider();
            var viewer = StoreFixture.Refresh(provider)["Farm1.Viewer"];

            Assert.Contains("Resource=Farm1.Viewer", provider.GetRadFile(viewer, false));
        }

        [Fact]
        public void ReconnectUserSessionsLaunchesTheStoresSessionsThroughTheCallbacks()
        {
            var shown = new List<(string Ica, string Resource, string Session)>();

            // Show receives each ICA file to launch and returns 0. Only the ICA text, the resource
            // id and the session id are kept.
            var status = store.NewProvider().ReconnectUserSessions(false, "Desktops.Win10",
                Show: (icaFile, resourceId, sessionId, transactionId, background) => { shown.Add((icaFile, resourceId, sessionId)); return 0; });

            Assert.Equal(ReconnectStatus.Reconnected, status);
            var session = Assert.Single(shown);
            Assert.Contains("InitialProgram=#Office Desktop", session.Ica);
            Assert.Equal(("Desktops.Win10", "3f6c1a90-1d1e-4c9e-9a0b-000000000001"), (session.Resource, session.Session));
        }

        [Fact]
        public void PerformMachinePowerOffPowersTheDesktopOffOnTheStore()
        {
            var provider = store.NewProvider();
            var resources = StoreFixture.Refresh(provider);

            Assert.Equal("MachineNotFound", provider.PerformMachinePowerOff(resources["Desktops.Lab"].PoweroffUrl));
            Assert.Equal(string.Empty, provider.PerformMachinePowerOff(resources["Desktops.Spare"].PoweroffUrl));

            provider.GetServices<ISessionProvider>().EnumerateSessions(false, new Uri(provider.RegistryConfig.SessionUrl), out IList<SessionDto> sessions);
            Assert.DoesNotContain(sessions, s => s.ResourceId == "Desktops.Spare");
        }

        [Fact]
        public void PropertiesEndpointsAndTheTokenServiceBelongToTheAccount()
        {
            var provider = store.NewProvider();
            StoreFixture.Refresh(provider);

            provider.UpdateRoamingAccountEndpoints("ZTNAEndpointsService", store.Server.BaseUrl + "ztna");
            Assert.Equal(store.Server.BaseUrl + "ztna", provider.RegistryConfig.ZTNAEndpointsService);
            Assert.Equal(store.DiscoveryUrl, provider.GetProperty("ConfigUrl"));

            var tokens = provider.GetServices<ITokenService>();
            // The services object is bound to the account that created it.
            Assert.Same(provider, ((DeliveryServicesSet)tokens).Provider);
            // User info comes from the account's token validation URL.
            var user = tokens.GetUserInfo(false, provider.FriendlyName, new Uri(provider.RegistryConfig.TokenValidationUrl));
            Assert.Equal("DEMO\\alice", user.UserName);
        }

        [Theory]
        [InlineData(HttpStatusCode.Unauthorized, CredentialsFailure.UsingDefaultAccount, null)]
        [InlineData(HttpStatusCode.ServiceUnavailable, CredentialsFailure.InvalidCredentials, ErrorType.RuntimeAuthorizationFailure)]
        [InlineData((HttpStatusCode)0, CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureNetworkConnectionError)]
        public void AStoreThatFailsOrIsNotThereGivesTheMappedError(HttpStatusCode status, CredentialsFailure failure, ErrorType? type)
        {
            // Status 0 stands for no server at all: the listener is still created, but an unused
            // port is used in its place.
            using (var failing = new LoopbackServer { AnswerStatus = status })
            {
                string url = status == 0 ? "http://127.0.0.1:" + LoopbackServer.FreePort() + "/" : failing.BaseUri.ToString();

                // Refresh against this URL must throw; the CommsError fields show how the failure
                // was classified.
                var error = Assert.Throws<CommsError>(() => StoreFixture.Refresh(store.NewProvider(url)));

                Assert.Equal(failure, error.CredentialsFailure);
                Assert.Equal(type, error.ErrorType);
                // Only the 503 case is shown as the store being unreachable.
                Assert.Equal(status == HttpStatusCode.ServiceUnavailable, error.ShowAsCouldNotContactStore);
            }
        }
    }
}
