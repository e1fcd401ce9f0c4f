/*
 * Logs the user off a store after a configured number of idle minutes. Reset restarts a main timer
 * and, for timeouts of five minutes or more, a toast timer that fires three minutes earlier; it
 * also stamps the provider's last active time. Three paths lead to InitiateLogoff, which stops
 * both timers and then invokes the caller's callback: the main timer expiring, resuming from sleep
 * after the timeout has passed, or an explicit call. The feature acts only when the constructor
 * flag is set, the provider is a cloud account, and the inactivity-timeout property parses to at
 * least one minute. Every entry point re-checks that condition. CheckIfItsTimeToLogOffOnStart
 * applies the same elapsed-time test to the stored last active time at startup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using Dazzle.BaseClassLibrary;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;
using Shared;
using ToastNotificationController;
using Timer = System.Timers.Timer;

namespace Dazzle.DeliveryServicesClient
{
    public class InactivityTimer : IDisposable
    {
        /// <summary>
        /// Values below one minute count as not configured. So does a value that fails to parse,
        /// because it reads as 0.
        /// </summary>
        const double minimumConfiguredInactivityTimeoutInMinutes = 1.0;
        /// <summary>
        /// Because the toast fires three minutes before logoff, requiring at least five minutes
        /// keeps the toast interval at two minutes or more.
        /// </summary>
        const double minimumTimeoutForToastInMinutes = 5.0;

        private Timer timer;
        private Timer toastShowTimer;
        private double interval;
        private readonly bool timeoutEnabled;
        private IProvider _parentProvider;
        /// <summary>
        /// The property is read anew on each access, so a changed value applies at the next check.
        /// </summary>
        private string parentProviderITO => _parentProvider.GetProperty(Config.propertyInactivityTimeoutInMinutes);

        private double getParentProviderITOInMinutes()
        {
            double ito = 0.0;
            // If parsing fails, ito stays 0.0, which reads as not configured.
            double.TryParse(parentProviderITO, out ito);
            return ito;
        }

        IInactivityToastHandler inactivityToastHandler;

        private Action<bool> elapsedEventHandler;
        private Action showInactivityToastEventHandler;

        PowerNotificationHandler powerNotificationHandler;

        public bool InactivityTimeoutConfigured
        {

            get
            {
                // All three conditions must hold. A null result from IsCloudAccount counts as
                // false.
                return timeoutEnabled ? _parentProvider.IsCloudAccount().GetValueOrDefault() ? (getParentProviderITOInMinutes() >= minimumConfiguredInactivityTimeoutInMinutes) : false : false;
            }
        }

        /// <summary>
        /// Initializes InactivityTimer instance and registers the elapsed and toast notification handlers.
        /// </summary>
        /// <param name="OnTimerElapsed"></param>
        public InactivityTimer(IProvider parentProvider, IInactivityToastHandler toastHandler, Action<bool> OnTimerElapsed, Action showInactivityToastNotification, bool enabled)
        {
            this.timeoutEnabled = enabled;
            _parentProvider = parentProvider;
            inactivityToastHandler = toastHandler;
            elapsedEventHandler += OnTimerElapsed;
            showInactivityToastEventHandler += showInactivityToastNotification;
            // Resume-from-sleep checks are hooked up only if the timeout is configured when the
            // object is constructed.
            if (InactivityTimeoutConfigured)
            {
                try
                {
                    powerNotificationHandler = new PowerNotificationHandler();
                    powerNotificationHandler.PowerEventReceived += OnPowerModeChanged;
                }
                catch (Exception e)
                {
                    Tracer.Misc.Trace($"InactivityTimer: PowerNotificationHandler couldn't be initialised due to exception = {e}");
                }
            }
        }

        public void TimerCleanup()
        {
            // Stop and Dispose are only called when a timer exists. The field keeps its reference
            // after disposal.
            timer?.Stop();
            timer?.Dispose();
        }

        public void ToastTimerCleanUp()
        {
            toastShowTimer?.Stop();
            toastShowTimer?.Dispose();
        }

        public void Reset()
        {
            try
            {
                // When the timeout is not configured, Reset leaves any existing timers untouched.
                if (InactivityTimeoutConfigured)
                {
                    TimerCleanup();
                    ToastTimerCleanUp();
                    // Clears any recorded inactivity toast for this store's host and name, so the
                    // new period starts without one.
                    inactivityToastHandler.ClearInactivityToastHistory(_parentProvider.GetStoreURL().Host, _parentProvider.FriendlyName);
                    // This parse cannot fail once the guard has passed, because the guard already
                    // parsed the same text under the same culture. Any other error is caught
                    // below.
                    interval = Convert.ToDouble(_parentProvider.GetProperty(Config.propertyInactivityTimeoutInMinutes));
                    // For example, a 30-minute timeout gives 30 × 60 × 1000 = 1,800,000 ms.
                    double intervalInMs = interval * 60 * 1000;
                    SaveLastActiveTime();
                    // Timers restart automatically by default and raise Elapsed on a thread-pool
                    // thread. InitiateLogoff disposes this timer on its first tick.
                    timer = new Timer(intervalInMs);
                    timer.Elapsed += ElapsedHandler;
                    timer.Start();

                    if (interval >= minimumTimeoutForToastInMinutes)
                    {
                        // For 30 minutes, the toast timer interval is 1,800,000 − 180,000 =
                        // 1,620,000 ms, which is 27 minutes. At the five-minute minimum it is
                        // 120,000 ms.
                        toastShowTimer = new Timer(intervalInMs - (3 * 60000)); // In milliseconds to sendtoast before the inactivity timeout
                        toastShowTimer.Elapsed += ElapsedToastHandler;
                        toastShowTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Misc.Trace($"InactivityTimer couldn't be initialised due to exception = {ex}");
            }
        }


        void ElapsedHandler(object sender, ElapsedEventArgs e)
        {
            Tracer.Misc.Trace("InactivityTimer disposed and tokens/cookies cleared for the provider");
            InitiateLogoff();
        }

        void ElapsedToastHandler(object sender, ElapsedEventArgs e)
        {
            // The timer that ticked is disposed on its first tick, so the toast shows once per
            // reset; a newer one that Reset made meanwhile keeps running.
            ((Timer)sender).Dispose();
            Tracer.Misc.Trace("InactivityTimer toast timer disposed and show inactivity Toast notification handler invoked");
            showInactivityToastEventHandler?.Invoke();
        }

        void OnPowerModeChanged(object sender, PowerEventArgs e)
        {
            switch (e.EventType)
            {
                // Only the automatic-resume event triggers the elapsed-time check. The other power
                // events are only traced.
                case PowerNotificationHandler.PBT_APMSUSPEND:
                    Tracer.Misc.Trace("InactivityTimer: OS is going to suspended state");
                    break;

                case PowerNotificationHandler.PBT_APMRESUMEAUTOMATIC:
                    Tracer.Misc.Trace("InactivityTimer: OS has automatically resumed from suspended state");
                    OnResumptionFromSleepMode();
                    break;

                case PowerNotificationHandler.PBT_APMRESUMESUSPEND:
                    Tracer.Misc.Trace("InactivityTimer: OS has resumed from suspended state");
                    break;

                default:
                    break;
            }
        }

        void OnResumptionFromSleepMode()
        {
            if (InactivityTimeoutConfigured)
            {
                var lastActiveTime = _parentProvider.LastActiveTime;
                // DateTime.MaxValue means no last active time is recorded, so nothing is compared.
                if (lastActiveTime != DateTime.MaxValue)
                {
                    var sleepDuration = DateTime.Now - lastActiveTime;
                    var inactivityTimeout = TimeSpan.FromMinutes(Convert.ToDouble(_parentProvider.GetProperty(Config.propertyInactivityTimeoutInMinutes)));

                    // For example, with a 15-minute timeout and a last activity 20 minutes ago,
                    // the user is logged off at once.
                    if (sleepDuration > inactivityTimeout)
                    {
                        Tracer.Misc.Trace("InactivityTimer: Toast to be cleared and Log out the user immediately due to powermode");
                        inactivityToastHandler.ClearInactivityToastHistory(_parentProvider.GetStoreURL().Host, _parentProvider.FriendlyName);
                        InitiateLogoff();
                    }
                }

            }
        }

        /// <summary>
        /// Both timers are stopped before the callback runs, so neither can fire during or after
        /// logoff. Timer-driven logoffs pass false.
        /// </summary>
        public void InitiateLogoff(bool isExplicitLogoff = false)
        {
            ToastTimerCleanUp();
            TimerCleanup();
            elapsedEventHandler?.Invoke(isExplicitLogoff);
        }

        void SaveLastActiveTime()
        {
            if (InactivityTimeoutConfigured)
            {
                try
                {
                    // Errors from the provider's setter are logged and swallowed, so Reset still
                    // starts its timers.
                    _parentProvider.LastActiveTime = DateTime.Now;
                    Tracer.Misc.Trace("InActivityTimer : Saving last active time");
                }
                catch (Exception e)
                {
                    Tracer.Misc.Trace("InactivityTimer:Could not save last active time due to reg creation error: " + e.Message);
                }
            }
        }

        public bool CheckIfItsTimeToLogOffOnStart()
        {
            var isTimeToLogOffOnStart = false;
            if (InactivityTimeoutConfigured)
            {
                var lastActiveTime = _parentProvider.LastActiveTime;
                if (lastActiveTime != DateTime.MaxValue)
                {
                    var sleepDuration = DateTime.Now - lastActiveTime;
                    var inactivityTimeout = TimeSpan.FromMinutes(Convert.ToDouble(_parentProvider.GetProperty(Config.propertyInactivityTimeoutInMinutes)));
                    if (sleepDuration > inactivityTimeout)
                    {
                        isTimeToLogOffOnStart = true;
                        Tracer.Misc.Trace("InactivityTimer: CheckIfItsTimeToLogOffOnStart true");
                    }
                }
                // The last active time is refreshed whenever the feature is configured, whatever
                // the result. A second call right after therefore returns false.
                _parentProvider.LastActiveTime = DateTime.Now;
            }
            return isTimeToLogOffOnStart;
        }

        #region Implement IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed;
        /// <summary>
        /// Dispose uses a disposed flag, so repeated calls do nothing after the first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                Tracer.Misc.Trace("InactivityTimer: Disposing InactivityTimer");
                try
                {
                    if (powerNotificationHandler != null)
                    {
                        powerNotificationHandler.PowerEventReceived -= OnPowerModeChanged;
                        powerNotificationHandler.Dispose();

                    }
                    TimerCleanup();
                    ToastTimerCleanUp();
                }
                catch (Exception ex)
                {
                    Tracer.Misc.Trace($"InactivityTimer: Exception during Dispose = {ex}");
                }
            }
            disposed = true;
        }
        ~InactivityTimer()
        {
            // The finalizer passes false, so it only sets the flag. It leaves the power handler
            // and timers untouched.
            Dispose(false);
        }
        #endregion Implement IDisposable

    }
}
