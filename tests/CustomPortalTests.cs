/*
 * Creates custom portal providers through CustomPortalProviderFactory.Static under the fixture's
 * Stores key, then loads them back from that key to check what was stored. One StoreFixture
 * instance is shared by all tests in the class. The tests in the Process-wide settings collection
 * don't run in parallel with one another. This matters here because the primary-store test sets an
 * environment variable and Config.RegisteredWithReceiver, and both stay set for the whole process.
 */
using System;
using Dazzle.Model;
using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// Custom portal accounts that CustomPortalProviderFactory creates and loads under the tests'
    /// own key, and the primary store the receiver shim stand-in reports.
    /// </summary>
    [Collection("Process-wide settings")]
    public class CustomPortalTests : IClassFixture<StoreFixture>
    {
        private readonly StoreFixture store;

        public CustomPortalTests(StoreFixture store)
        {
            this.store = store;
            // xUnit builds a new instance for each test, so this runs before every test and sets
            // Static before Create or Load use it.
            CustomPortalProviderFactory.InitStaticReference();
        }

        private CustomPortalProvider Create(string name, string url = "https://portal.example/")
        {
            return (CustomPortalProvider)CustomPortalProviderFactory.Static.Create(store, store.Stores, name, url, "admin", email: "user@example", publicGACSEndpoint: "https://gacs/public", privateGACSEndpoint: "https://gacs/private", gacsStoreAdditionAllowedType: "trusted");
        }

        private CustomPortalProvider Load(CustomPortalProvider provider)
        {
            // Load reads a new provider from the stored key, so the assertions check what was
            // written rather than the object in memory.
            using (var key = store.Stores.OpenSubKey(provider.ID))
            {
                return (CustomPortalProvider)CustomPortalProviderFactory.Static.Load(store, key);
            }
        }

        [Fact]
        public void CreateWritesAnHttpsPortalAccountAndLoadReadsItBack()
        {
            var created = Create("Portal");
            var loaded = Load(created);

            Assert.Equal("CustomPortal", store.Stores.OpenSubKey(created.ID).GetValue("type"));
            Assert.Equal(new[] { created.ID, "Portal", "https://portal.example/", "admin", "user@example", "https://gacs/public", "https://gacs/private", "trusted" },
                new[] { loaded.ID, loaded.FriendlyName, loaded.ConfigURL, loaded.ConfiguredByAdministator, loaded.SourceAddress, loaded.GetPublicGACSSettingsEndpoint(), loaded.GetPrivateGACSSettingsEndpoint(), loaded.GetStoreAdditionAllowType() });

            // A second provider named Portal is expected to get the ID "Portal1", compared
            // ignoring case.
            Assert.Equal("Portal1", Create("Portal").ID, ignoreCase: true);
            // An http portal URL, and isCustomPortal set to false, each give null, and no subkey
            // is written for the refused name.
            Assert.Null(Create("Plain", "http://portal.example/"));
            Assert.DoesNotContain("Plain", store.Stores.GetSubKeyNames());
            Assert.Null(CustomPortalProviderFactory.Static.Create(store, store.Stores, "Other", "https://portal.example/", "admin", isCustomPortal: false));
        }

        [Fact]
        public void NameEnforcedByAdminComesBackAndTheUserOverrideWinsOverTheAdmin()
        {
            var provider = Create("Settings");
            provider.NameEnforcedByAdmin = "Corporate";
            provider.EnabledByAdmin = true;

            // Each Load reads the key again, so every setter used below is expected to take effect
            // in what is stored.
            var loaded = Load(provider);
            Assert.Equal("Corporate", loaded.NameEnforcedByAdmin);
            Assert.True(loaded.Enabled);
            // The user override wins in both directions: false beats the admin's true, and true
            // beats the admin's false. Setting it to null falls back to the admin value, which is
            // false at that point.
            provider.EnabledUserOverride = false;
            Assert.False(Load(provider).Enabled);
            provider.EnabledByAdmin = false;
            provider.EnabledUserOverride = true;
            Assert.True(Load(provider).Enabled);
            provider.EnabledUserOverride = null;
            Assert.False(Load(provider).Enabled);
        }

        [Fact]
        public void IsPrimaryStoreOnlyForTheStoreTheReceiverReports()
        {
            var primary = Create("Primary");
            var other = Create("Secondary");
            // The random record ID matches no other provider. Once RegisteredWithReceiver is set,
            // only the provider whose ServiceRecordId equals RECEIVER_PRIMARY_STORE is expected to
            // count as primary.
            primary.ServiceRecordId = "record-" + Guid.NewGuid().ToString("N");
            other.ServiceRecordId = "record-other";
            Environment.SetEnvironmentVariable("RECEIVER_PRIMARY_STORE", primary.ServiceRecordId);
            Config.RegisteredWithReceiver = true;

            Assert.True(Load(primary).isPrimaryStore());
            Assert.False(Load(other).isPrimaryStore());
        }
    }
}
