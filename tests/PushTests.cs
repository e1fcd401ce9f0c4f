/*
 * Tests push notifications: a handler built on a fresh provider negotiates a connection with the
 * test store server's push hub, the server pushes messages on it, and the shared toast handler
 * records each one it shows. The toast list is shared by every test, so each test notes its length
 * first and then compares only the entries added after that. A hub path that does not exist must
 * yield an empty connection id.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PushNotificationController;
using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// PushNotificationHandler on a Provider that ProviderFactory builds, against the store stand-in's
    /// push hub. The toast handler is shared, so each test looks only at what it adds.
    /// </summary>
    public class PushTests : IClassFixture<StoreFixture>
    {
        private readonly StoreFixture store;

        public PushTests(StoreFixture store)
        {
            this.store = store;
        }

        private string Hub
        {
            get { return store.Server.BaseUrl + "Obrotro/Store/push"; }
        }

        /// <summary>
        /// Takes a snapshot under the list's lock, because pushed messages are added from other
        /// threads. It skips the first count entries: with three toasts already shown,
        /// ShownSince(3) returns only those added later.
        /// </summary>
        private static string[] ShownSince(int count)
        {
            var shown = IWSToastHandler.Instance.Shown;
            lock (shown)
            {
                return shown.Skip(count).ToArray();
            }
        }

        [Fact]
        public async Task MessagesPushedOnTheNegotiatedConnectionAreShownUntilItIsClosed()
        {
            var provider = store.NewProvider();
            provider.RegistryConfig.CustomerId = "customer";
            provider.StoreGuid = "instance";
            var handler = new PushNotificationHandler(provider);
            // Counted before connecting, so toasts left by earlier tests are excluded from every
            // check below.
            int before = ShownSince(0).Length;

            string connectionId = await handler.CreatePushNotificationConnection("alice", Hub);

            // Push returns the ids of the connections it reached, so this connection must be the
            // only one listening.
            Assert.Equal(new[] { connectionId }, store.Server.Push("Your desktop is ready"));
            store.Server.Push("Maintenance at 6 pm");
            // Delivery is asynchronous, so this polls for up to 5000 ms until both messages have
            // arrived.
            Assert.True(SpinWait.SpinUntil(() => ShownSince(before).Length == 2, 5000));
            Assert.Equal(new[] { "Your desktop is ready", "Maintenance at 6 pm" }, ShownSince(before));

            handler.CloseSignalRConnection();
            store.Server.Push("Too late");
            // After closing, the test waits a fixed 500 ms so that a late delivery would show up;
            // the count must still be 2.
            Thread.Sleep(500);
            Assert.Equal(2, ShownSince(before).Length);
        }

        [Fact]
        public async Task AFailedNegotiateGivesNoConnection()
        {
            var handler = new PushNotificationHandler(store.NewProvider());

            // The "nohub" path makes the negotiate fail, and the handler returns an empty string
            // instead of throwing.
            Assert.Equal(string.Empty, await handler.CreatePushNotificationConnection("alice", store.Server.BaseUrl + "Obrotro/Store/nohub"));
        }
    }
}
