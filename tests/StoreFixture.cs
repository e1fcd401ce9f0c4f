using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Microsoft.Win32;
using ToastNotificationController;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// The store stand-in on a free port, ProviderFactory set up as the host does it, and the
    /// tests' own HKCU key for store accounts, unique to the run and deleted afterwards.
    /// </summary>
    public sealed class StoreFixture : IDisposable, IGlobalState
    {
        private readonly string TestKey = @"Software\DazzleProviderTests" + Guid.NewGuid().ToString("N");

        public readonly StoreServer.StoreServer Server = new StoreServer.StoreServer();
        public readonly RegistryKey Stores;

        public StoreFixture()
        {
            Server.Start(LoopbackServer.FreePort(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store.xml"));
            ProviderFactory.InitStaticReference(AuthManager.CreateConnection());
            Stores = Registry.CurrentUser.CreateSubKey(TestKey);
        }

        public string DiscoveryUrl
        {
            get { return Server.BaseUrl + "Obrotro/Store/discovery"; }
        }

        public IInactivityToastHandler InactivityToastHandler
        {
            get { return null; }
        }

        /// <summary>
        /// A new account for the store at url (the stand-in's discovery URL by default).
        /// </summary>
        public Provider NewProvider(string url = null)
        {
            return (Provider)ProviderFactory.Static.Create(this, Stores, "Store", url ?? DiscoveryUrl, string.Empty);
        }

        /// <summary>
        /// The store's resources by id, as RefreshResources fills an empty list.
        /// </summary>
        public static Dictionary<string, Resource> Refresh(Provider provider)
        {
            var resources = new List<IResource>();
            provider.RefreshResources(resources, default, false, null, default);
            return resources.Cast<Resource>().ToDictionary(r => r.RID);
        }

        public void Dispose()
        {
            Server.Stop();
            Stores.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
        }
    }
}
