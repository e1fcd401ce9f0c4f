using System;
using System.Linq;
using System.Text;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.Model;
using Newtonsoft.Json;
using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// Connection leasing through Providers that ProviderFactory builds, against the store stand-in.
    /// </summary>
    public class LeasingTests : IClassFixture<StoreFixture>
    {
        private readonly StoreFixture store;

        public LeasingTests(StoreFixture store)
        {
            this.store = store;
        }

        /// <summary>
        /// A new account that has read the store's discovery document and, as the host does, written the
        /// leasing endpoints service's URLs to its values.
        /// </summary>
        private Provider LeasingProvider()
        {
            var provider = store.NewProvider();
            StoreFixture.Refresh(provider);
            // The token-service view is cast to DeliveryServicesSet, which carries the leasing
            // endpoint calls.
            var services = provider.GetServices<ITokenService>() as DeliveryServicesSet;
            var endpoints = services.GetLeasingServiceEndpoints(false, provider.FriendlyName, new Uri(provider.RegistryConfig.LeasingEndpointsService));
            // Written through UpdateRoamingAccountEndpoints because the lease wrapper calls
            // whatever URL these values hold, as the dead-URL test below relies on.
            provider.UpdateRoamingAccountEndpoints("Lease_PropertiesUrl", endpoints.LeasePropertiesUrl);
            provider.UpdateRoamingAccountEndpoints("Lease_CallHomeURL", endpoints.LeaseCallHomeUrl);
            return provider;
        }

        private static string DeadUrl()
        {
            // FreePort gives a port that nothing listens on once its probe stops, so a request
            // here fails to connect.
            return "http://127.0.0.1:" + LoopbackServer.FreePort() + "/Obrotro/Store/leasing/properties";
        }

        private static void Expire(Provider provider)
        {
            // Two hours back, in round-trip format, puts the last update outside the cache window,
            // so the next call fetches again.
            provider.UpdateRoamingAccountEndpoints("Lease_CachedPropertiesLastUpdated", DateTime.Now.AddHours(-2).ToString("o"));
        }

        [Fact]
        public void LeasingEndpointsServicesGiveTheStoresEndpoints()
        {
            var provider = LeasingProvider();
            // The sync endpoints come from their own service URL and are written to the account
            // like the leasing ones.
            var sync = (provider.GetServices<ITokenService>() as DeliveryServicesSet)
                .GetLeasingSyncServiceEndpoints(false, provider.FriendlyName, new Uri(provider.RegistryConfig.LeasingSyncEndpointsService));
            provider.UpdateRoamingAccountEndpoints("LeaseSync_GetRootMetadataUrl", sync.LeaseSync_GetRootMetadataUrl);
            provider.UpdateRoamingAccountEndpoints("LeaseSync_GetFilesUrl", sync.LeaseSync_GetFilesUrl);

            string leasing = store.Server.BaseUrl + "Obrotro/Store/leasing/";
            var config = provider.RegistryConfig;
            Assert.Equal(new[] { leasing + "properties", leasing + "callhome", leasing + "sync/rootmetadata", leasing + "sync/files" },
                new[] { config.Lease_PropertiesUrl, config.Lease_CallHomeURL, config.LeaseSync_GetRootMetadataUrl, config.LeaseSync_GetFilesUrl });
            // These two sync URLs are checked on the response only; they are not written to the
            // account.
            Assert.Equal(new[] { leasing + "sync/file", leasing + "sync/childrenmetadata" }, new[] { sync.LeaseSync_GetFileUrl, sync.LeaseSync_GetChildrenMetadataUrl });
        }

        [Fact]
        public void LeasePropertiesComeFromTheStoreAndAreKeptForTheWindow()
        {
            var provider = LeasingProvider();
            var wrapper = provider.GetServices<ILeaseApiWrapper>();
            var requests = store.Server.LeasingRequests;
            int before = requests.Count;

            var properties = wrapper.GetLeasePropertiesResponse(false, provider.FriendlyName, "store-guid", "user-1", 1);
            // One call gives two GET requests to the properties endpoint.
            Assert.Equal(new[] { "GET properties 200", "GET properties 200" }, requests.Skip(before));
            Assert.True(properties.properties.resourceLeasingEnabled);
            Assert.Equal(30, properties.properties.resourceLeaseValidityPeriodInDays);
            Assert.Equal(60, properties.properties.telemetryLaunchMinTimeIntervalMins);
            // The cache holds the response as Base64 of its UTF-8 JSON, which must match the
            // returned object serialized the same way.
            string cached = Encoding.UTF8.GetString(Convert.FromBase64String(provider.GetProperty("Lease_CachedProperties")));
            Assert.Equal(JsonConvert.SerializeObject(properties), cached);

            // Within the window, the cached copy comes back and no request is made.
            Assert.Equal(cached, JsonConvert.SerializeObject(wrapper.GetLeasePropertiesResponse(false, provider.FriendlyName, "store-guid", "user-1", 1)));
            Assert.Equal(before + 2, requests.Count);

            Expire(provider);
            wrapper.GetLeasePropertiesResponse(false, provider.FriendlyName, "store-guid", "user-1", 1);
            // After Expire, the call goes to the store again, with two requests as before.
            Assert.Equal(before + 4, requests.Count);
        }

        [Fact]
        public void WithTheStoreDownTheStaleCacheElseTheDefaultsComeBack()
        {
            var provider = LeasingProvider();
            var wrapper = provider.GetServices<ILeaseApiWrapper>();
            var fromStore = wrapper.GetLeasePropertiesResponse(false, provider.FriendlyName, "store-guid", "user-1", 1);
            Expire(provider);
            // The cache is stale and the store cannot be reached, so the stale copy is returned
            // instead of an error.
            provider.UpdateRoamingAccountEndpoints("Lease_PropertiesUrl", DeadUrl());

            var stale = wrapper.GetLeasePropertiesResponse(false, provider.FriendlyName, "store-guid", "user-1", 1);
            Assert.Equal(JsonConvert.SerializeObject(fromStore), JsonConvert.SerializeObject(stale));

            // This account was never refreshed and has nothing cached, so the dead URL leaves only
            // the defaults.
            var uncached = store.NewProvider();
            uncached.UpdateRoamingAccountEndpoints("Lease_PropertiesUrl", DeadUrl());
            var defaults = uncached.GetServices<ILeaseApiWrapper>().GetLeasePropertiesResponse(false, uncached.FriendlyName, "store-guid", "user-1", 1).properties;
            Assert.False(defaults.resourceLeasingEnabled);
            Assert.True(defaults.deleteResourceLeasesOnLogOff);
            Assert.Equal(0, defaults.resourceLeaseValidityPeriodInDays);
        }

        [Fact]
        public void CallHomePostsItsPayloadAndA401LeadsToOneTokenRefreshAndOneRetry()
        {
            var provider = LeasingProvider();
            var wrapper = provider.GetServices<ILeaseApiWrapper>();
            var requests = store.Server.LeasingRequests;
            int before = requests.Count;

            var callHome = wrapper.GetCallHomeResponse(false, provider.FriendlyName, "store-guid", "user-2", "{\"leases\":3}", 60);
            Assert.Equal("Success", callHome.ResponseStatus);
            Assert.Equal("{\"callHomes\":1}", Encoding.UTF8.GetString(callHome.ResponseBytes));
            Assert.Equal("user-2:{\"leases\":3}", store.Server.CallHomes.Last());
            Assert.Equal(new[] { "GET callhome 200", "POST callhome 200" }, requests.Skip(before));

            provider.SecondaryTokenForCLSync = "tok-not-issued";
            before = requests.Count;
            callHome = wrapper.GetCallHomeResponse(false, provider.FriendlyName, "store-guid", "user-2", "{\"leases\":2}", 60);
            Assert.Equal("Success", callHome.ResponseStatus);
            Assert.Equal("{\"callHomes\":2}", Encoding.UTF8.GetString(callHome.ResponseBytes));
            // Exactly one refresh GET and one retried POST follow the 401, and the call-home count
            // in the reply is now 2.
            Assert.Equal(new[] { "POST callhome 401", "GET callhome 200", "POST callhome 200" }, requests.Skip(before));
        }
    }
}
