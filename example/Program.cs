using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dazzle.DeliveryServicesClient;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Microsoft.Win32;
using ToastNotificationController;

namespace Example
{
    /// <summary>
    /// The host's part: keeps one store account under HKCU, lists its resources, subscribes to one,
    /// fetches its icon and launches it.
    /// </summary>
    internal static class Program
    {
        private const string StoresKey = @"Software\Dazzle\Example\Stores";

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <store URL>");
                return 2;
            }

            ProviderFactory.InitStaticReference(AuthManager.CreateConnection());
            if (ProviderFactory.Static.ValidateURLEnteredByUser(args[0], out string storeUrl, false) != ValidateURLStatus.Valid)
            {
                Console.Error.WriteLine("Not a store URL: " + args[0]);
                return 2;
            }

            try
            {
                Provider provider = LoadOrCreateAccount(storeUrl);
                Console.WriteLine("Store account {0}: {1}", provider.ID, provider.ConfigURL);

                var resources = new List<IResource>();
                provider.RefreshResources(resources, default, false, null, default);
                Console.WriteLine("Resources:");
                foreach (Resource resource in resources)
                {
                    Console.WriteLine("  {0,-18} {1,-16} {2,-12} {3}", resource.RID, resource.FriendlyName, resource.ResourceType, resource.State);
                }

                Resource chosen = resources.Cast<Resource>().First(r => !r.State.IsLogicallySubscribed() && r.IcaLaunchUrl != null);
                provider.Subscribe(chosen, new SubscriptionData(), false);
                Console.WriteLine("Subscribed to {0}: the store says {1}", chosen.FriendlyName, chosen.ServerState);

                Console.WriteLine("Icon of {0}: {1} bytes", chosen.FriendlyName, chosen.GetIcon(false).Length);

                Console.WriteLine("ICA file of {0}:", chosen.FriendlyName);
                Console.WriteLine(Launch(provider, chosen));
                return 0;
            }
            catch (CommsError e)
            {
                Console.Error.WriteLine("The store could not be used: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// The account with this URL under StoresKey, or a new one.
        /// </summary>
        private static Provider LoadOrCreateAccount(string storeUrl)
        {
            var state = new HostState();
            using (RegistryKey stores = Registry.CurrentUser.CreateSubKey(StoresKey))
            {
                foreach (string name in stores.GetSubKeyNames())
                {
                    using (RegistryKey key = stores.OpenSubKey(name))
                    {
                        if (ProviderFactory.Static.Load(state, key) is Provider known && known.ConfigURL == storeUrl)
                        {
                            return known;
                        }
                    }
                }
                return (Provider)ProviderFactory.Static.Create(state, stores, "Example Store", storeUrl, string.Empty);
            }
        }

        /// <summary>
        /// Asks again, at the URL and after the delay the store gives, while the resource is starting.
        /// </summary>
        private static string Launch(Provider provider, Resource resource)
        {
            string transactionId = Guid.NewGuid().ToString();
            string retryUrl = null;
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return provider.GetICAFile(resource.IcaLaunchUrl.ToString(), retryUrl, false, out _, false, transactionId);
                }
                catch (RetryException retry) when (attempt < 5)
                {
                    Console.WriteLine("  {0} is starting ({1}); asking again in {2:0.#} s", resource.FriendlyName, retry.retryReason, retry.retrySpan.TotalSeconds);
                    Thread.Sleep(retry.retrySpan > TimeSpan.Zero ? retry.retrySpan : TimeSpan.Zero);
                    retryUrl = retry.retryKey;
                }
            }
        }

        private class HostState : IGlobalState
        {
            public IInactivityToastHandler InactivityToastHandler
            {
                get { return null; }
            }
        }
    }
}
