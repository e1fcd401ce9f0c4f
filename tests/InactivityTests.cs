using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Dazzle.Model;
using Shared;
using ToastNotificationController;
using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// The inactivity logoff of cloud accounts with a one-minute timeout, as the host starts it
    /// through OnProviderInitialized; the test is the host's state and records its toast calls.
    /// </summary>
    public class InactivityTests : IClassFixture<StoreFixture>, IGlobalState, IInactivityToastHandler
    {
        /// <summary>
        /// The powrprof stand-in's own call: hands the event to every registered callback.
        /// </summary>
        [DllImport("powrprof")]
        private static extern void RaisePowerEvent(uint type);

        private readonly StoreFixture store;
        /// <summary>
        /// Blocking, so a test can wait with a timeout for a logoff that a timer raises on another
        /// thread.
        /// </summary>
        private readonly BlockingCollection<InactivityLogOffArgs> logOffs = new BlockingCollection<InactivityLogOffArgs>();
        /// <summary>
        /// Concurrent, so toast calls made on other threads and the test's reads need no lock.
        /// </summary>
        private readonly ConcurrentQueue<string> toastCalls = new ConcurrentQueue<string>();

        public InactivityTests(StoreFixture store)
        {
            this.store = store;
        }

        public IInactivityToastHandler InactivityToastHandler
        {
            get { return this; }
        }

        void IInactivityToastHandler.ShowInactivityToast(string storeHost, string storeName)
        {
            // Only the store name is kept; Start names every store "Inactivity".
            toastCalls.Enqueue("Show " + storeName);
        }

        void IInactivityToastHandler.ClearInactivityToastHistory(string storeHost, string storeName)
        {
            toastCalls.Enqueue("Clear " + storeName);
        }

        private Provider Start(bool isCloudAccount = true)
        {
            var provider = (Provider)ProviderFactory.Static.Create(this, store.Stores, "Inactivity", store.DiscoveryUrl, string.Empty, isCloudAccount);
            // Sets the timeout property to one minute. The tests' 50-second and 2-minute idle
            // times fall on either side of it.
            provider.UpdateRoamingAccountEndpoints(Config.propertyInactivityTimeoutInMinutes, "1");
            // logOffs.Add is the logoff callback; the other two arguments are left null.
            provider.OnProviderInitialized(logOffs.Add, null, null);
            return provider;
        }

        [Fact]
        public void ResetArmsTheTimerWhichLogsOffWhenTheTimeoutRunsOut()
        {
            using (var provider = Start())
            {
                // Thirty seconds idle is under the timeout, so Reset must move LastActiveTime to
                // now rather than leave it as it is.
                provider.LastActiveTime = DateTime.Now.AddSeconds(-30);
                provider.ResetInactivityTimer();

                Assert.InRange(provider.LastActiveTime, DateTime.Now.AddSeconds(-5), DateTime.Now);
                Assert.Equal(new[] { "Clear Inactivity", "Clear Inactivity" }, toastCalls);
                // Waits up to 75 seconds: the one-minute timeout plus a margin for the timer to
                // fire.
                Assert.True(logOffs.TryTake(out var logOff, TimeSpan.FromSeconds(75)));
                Assert.False(logOff.ExplicitLogoff);
                Assert.Equal(store.DiscoveryUrl, logOff.ConfigURL);
            }
        }

        [Fact]
        public void LogOffHandlerLogsOffExplicitly()
        {
            using (var provider = Start())
            {
                // The handler logs off at once, so TryTake needs no wait.
                provider.LogOffHandler(true);

                Assert.True(logOffs.TryTake(out var logOff));
                Assert.True(logOff.ExplicitLogoff);
            }
        }

        [Fact]
        public void AResumeLogsOffAtOnceOnlyAfterMoreThanTheTimeoutUntilTheTimerIsDisposed()
        {
            using (var provider = Start())
            {
                // 50 seconds idle is below the one-minute timeout, so this resume must not log
                // off.
                provider.LastActiveTime = DateTime.Now.AddSeconds(-50);
                RaisePowerEvent(PowerNotificationHandler.PBT_APMRESUMEAUTOMATIC);
                Assert.Empty(logOffs);

                // Two minutes idle exceeds the timeout, so the same resume now logs off at once,
                // and not explicitly.
                provider.LastActiveTime = DateTime.Now.AddMinutes(-2);
                RaisePowerEvent(PowerNotificationHandler.PBT_APMRESUMEAUTOMATIC);
                Assert.True(logOffs.TryTake(out var logOff));
                Assert.False(logOff.ExplicitLogoff);
                Assert.Equal(new[] { "Clear Inactivity", "Clear Inactivity" }, toastCalls);
            }
            // The using block has disposed the provider, so this resume brings no logoff.
            RaisePowerEvent(PowerNotificationHandler.PBT_APMRESUMEAUTOMATIC);
            Assert.Empty(logOffs);
        }

        [Fact]
        public void CheckIfItsTimetoLogOffOnStartIsTrueOnlyAfterMoreThanTheTimeout()
        {
            using (var provider = Start())
            {
                provider.LastActiveTime = DateTime.Now.AddMinutes(-2);
                Assert.True(provider.CheckIfItsTimetoLogOffOnStart());

                provider.LastActiveTime = DateTime.Now.AddSeconds(-50);
                Assert.False(provider.CheckIfItsTimetoLogOffOnStart());
            }
        }

        [Fact]
        public void ANonCloudAccountNeverArms()
        {
            using (var provider = Start(isCloudAccount: false))
            {
                provider.ResetInactivityTimer();
                // A non-cloud account keeps LastActiveTime at MaxValue, so no elapsed time can
                // reach the timeout, even after it is set back two minutes below.
                Assert.Equal(DateTime.MaxValue, provider.LastActiveTime);

                provider.LastActiveTime = DateTime.Now.AddMinutes(-2);
                RaisePowerEvent(PowerNotificationHandler.PBT_APMRESUMEAUTOMATIC);
                Assert.False(provider.CheckIfItsTimetoLogOffOnStart());
                Assert.Empty(logOffs);
                Assert.Empty(toastCalls);
            }
        }
    }
}
