using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using Dazzle.Model;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Obrotro.FeatureFlagsWrapper;
using Shared;
using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// GacsHandler and FeatureFlagHelper against the store stand-in's GACS service and the native
    /// feature-flag stand-in, which FeatureFlagHelper finds through its registry path (written by
    /// a test and deleted afterwards) and which reads this test's flags file.
    /// </summary>
    [Collection("Process-wide settings")]
    public sealed class GacsTests : IClassFixture<StoreFixture>, IDisposable
    {
        private readonly StoreFixture store;
        private readonly string flagsFile = Path.GetTempFileName();
        /// <summary>
        /// Where the handler saves fetched settings. It is deleted in the constructor and in
        /// Dispose, so a test only sees a file its own calls wrote.
        /// </summary>
        private readonly string settingsFile = Path.Combine(Config.AnthemStoreDirectory, Constants.GacsSettingsFileName);
        /// <summary>
        /// The shallowest registry key InstallFeatureFlagLibrary had to create, or null. Dispose
        /// deletes from there, so keys that existed before are left alone.
        /// </summary>
        private string createdKey;

        public GacsTests(StoreFixture store)
        {
            this.store = store;
            // The variable is process-wide, and the collection attribute keeps this class from
            // running alongside the other members of that collection.
            Environment.SetEnvironmentVariable("FEATURE_FLAGS_FILE", flagsFile);
            File.Delete(settingsFile);
        }

        [Fact]
        public void TheGacsFeatureFlagIsReadFromTheLibraryAndIsOffWithoutIt()
        {
            // The flag is on in the file, so a false result below can only come from the library
            // not being found.
            File.WriteAllText(flagsFile, "isAuthenticatedGACSSupportEnabled=true");
            // A new AppDomain has its own static fields, so FeatureFlagHelper there starts fresh
            // and looks for the library before this test has written the registry path.
            AppDomain withoutLibrary = AppDomain.CreateDomain("WithoutFeatureFlagLibrary", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack runs the static QueryFlags inside the other domain. The result comes
                // back through SetData and GetData because objects are not shared across domains.
                withoutLibrary.DoCallBack(QueryFlags);
                Assert.False((bool)withoutLibrary.GetData("flags"));
            }
            finally
            {
                AppDomain.Unload(withoutLibrary);
            }

            InstallFeatureFlagLibrary();
            // Init runs after the path is written, so the helper in this domain finds and loads
            // the library, which then reads true from the file.
            FeatureFlagHelper.Init();
            Assert.True(FeatureFlagHelper.isAuthenticatedGACSSupportEnabled());
        }

        [Fact]
        public void RegisterFetchesNothingWithTheFlagOff()
        {
            InstallFeatureFlagLibrary();
            File.WriteAllText(flagsFile, "isAuthenticatedGACSSupportEnabled=false");
            NewPrimaryStore();
            // Taken here because earlier tests on the shared server have already added requests.
            int before = store.Server.GacsRequests.Count;

            GacsHandler.Register();

            Assert.Equal(before, store.Server.GacsRequests.Count);
            Assert.False(File.Exists(settingsFile));
        }

        [Fact]
        public void RegisterKeepsThePrimaryStoresSettingsCurrentUntilExit()
        {
            InstallFeatureFlagLibrary();
            File.WriteAllText(flagsFile, "isAuthenticatedGACSSupportEnabled=true");
            Provider primary = NewPrimaryStore();
            var requests = store.Server.GacsRequests;
            int before = requests.Count;

            GacsHandler.Register();
            // Register makes one public fetch, and only autoUpdateChannel is saved from it.
            Assert.Equal(new[] { "public 200" }, requests.Skip(before));
            Assert.Equal(new[] { "autoUpdateChannel" }, SavedSettings().Properties().Select(p => p.Name));

            // Events naming an account other than the primary one must not trigger any fetch.
            EventManager.Raise("AddAccountFlowFinished", this, new AddAccountFlowFinishedEventArgs { serviceRecordId = "another" });
            EventManager.Raise("LoginFinished", this, new LoginFinishedEventArgs { loginInfo = new LoginInfo { serviceRecordId = "another" } });
            Assert.Single(requests.Skip(before));

            // Events naming the primary account add another public fetch plus the private
            // requests, after which storeSessionTimeout is saved as well.
            EventManager.Raise("AddAccountFlowFinished", this, new AddAccountFlowFinishedEventArgs { serviceRecordId = primary.ServiceRecordId });
            EventManager.Raise("LoginFinished", this, new LoginFinishedEventArgs { loginInfo = new LoginInfo { serviceRecordId = primary.ServiceRecordId } });
            // The token request is refused and brings the secondary token the settings request then carries.
            Assert.Equal(new[] { "public 200", "public 200", "private 401", "private 200" }, requests.Skip(before));
            Assert.Equal("480", (string)SavedSettings()["storeSessionTimeout"]);

            // The timer is a private static field, so it is read by reflection. It stays enabled
            // after Register until the Exit event stops it.
            var timer = (Timer)typeof(GacsHandler).GetField("settingsTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(timer.Enabled);
            EventManager.Raise("Exit", this, EventArgs.Empty);
            Assert.False(timer.Enabled);
        }

        private static void QueryFlags()
        {
            // Runs inside the other domain; only the AppDomain data slot carries the bool back.
            AppDomain.CurrentDomain.SetData("flags", FeatureFlagHelper.isAuthenticatedGACSSupportEnabled());
        }

        /// <summary>
        /// An account of the stand-in's store, with its GACS endpoints, that the receiver names primary.
        /// </summary>
        private Provider NewPrimaryStore()
        {
            var provider = (Provider)ProviderFactory.Static.Create(store, store.Stores, "Gacs", store.DiscoveryUrl, string.Empty,
                publicGACSEndpoint: store.Server.BaseUrl + "Obrotro/Store/gacs/public", privateEndpoint: store.Server.BaseUrl + "Obrotro/Store/gacs/private");
            // A fresh id on every call never equals the "another" id the events use, and
            // RECEIVER_PRIMARY_STORE then names this account primary.
            provider.ServiceRecordId = Guid.NewGuid().ToString();
            provider.RegistryConfig.CustomerId = "demo";
            Environment.SetEnvironmentVariable("RECEIVER_PRIMARY_STORE", provider.ServiceRecordId);
            return provider;
        }

        private JObject SavedSettings()
        {
            // Only the settings object is compared. A missing file throws here rather than
            // yielding null.
            return (JObject)JObject.Parse(File.ReadAllText(settingsFile))["settings"];
        }

        /// <summary>
        /// Writes the stand-in library's path under FeatureFlagHelper's registry key, for every architecture.
        /// </summary>
        private void InstallFeatureFlagLibrary()
        {
            // The path is split so each prefix can be probed. Example: for A\B\C where A exists
            // and B does not, i=1 finds A, then i=2 records A\B and the loop stops.
            string[] names = FeatureFlagHelper.FeatureFlagHelperPath.Split('\\');
            // The loop does nothing when createdKey was already set by an earlier call in the same
            // test.
            for (int i = 1; i <= names.Length && createdKey == null; i++)
            {
                using (RegistryKey existing = Registry.CurrentUser.OpenSubKey(string.Join("\\", names, 0, i)))
                {
                    createdKey = existing == null ? string.Join("\\", names, 0, i) : null;
                }
            }
            // CreateSubKey opens the key if it is present, or else creates every missing level.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(FeatureFlagHelper.FeatureFlagHelperPath))
            {
                foreach (string architecture in new[] { "X64", "ARM64", "X86" })
                {
                    key.SetValue(architecture, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libFeatureFlagHelper.so"));
                }
            }
        }

        public void Dispose()
        {
            // The false argument keeps this from throwing when the key is absent, as in tests that
            // never install the library.
            Registry.CurrentUser.DeleteSubKeyTree(createdKey ?? FeatureFlagHelper.FeatureFlagHelperPath, false);
            Environment.SetEnvironmentVariable("RECEIVER_PRIMARY_STORE", null);
            File.Delete(flagsFile);
            File.Delete(settingsFile);
        }
    }
}
