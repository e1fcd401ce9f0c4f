/*
 * Subscribes to Windows suspend and resume notifications through powrprof.dll and raises
 * PowerEventReceived with the raw event type for each callback. The constructor marshals a
 * subscribe-parameters struct holding a managed delegate, registers it, and keeps the returned
 * handle. Dispose or the finalizer unregisters that handle once. The PBT_ constants let
 * subscribers tell suspend from the two kinds of resume.
 */
using System;
using System.Runtime.InteropServices;
using Dazzle.Logger;

namespace Shared
{
    /// <summary>
    /// Carries the notification type exactly as the system passed it to the callback.
    /// </summary>
    public class PowerEventArgs : EventArgs
    {
        public uint EventType { get; }
        public PowerEventArgs(uint eventType)
        {
            this.EventType = eventType;
        }
    }

    public class PowerNotificationHandler : IDisposable
    {
        public delegate uint DeviceNotifyCallbackRoutine(IntPtr Context, uint Type, IntPtr Setting);

        [DllImport("powrprof.dll", SetLastError = true)]
        private static extern uint PowerRegisterSuspendResumeNotification(
            uint Flags,
            IntPtr Recipient,
            out IntPtr RegistrationHandle);

        [DllImport("powrprof.dll", SetLastError = true)]
        private static extern uint PowerUnregisterSuspendResumeNotification(
            IntPtr RegistrationHandle);

        [StructLayout(LayoutKind.Sequential)]
        public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
        {
            public DeviceNotifyCallbackRoutine Callback;
            public IntPtr Context;
        }

        public const uint DEVICE_NOTIFY_CALLBACK = 2;
        public const uint PBT_APMSUSPEND = 4;
        public const uint PBT_APMRESUMESUSPEND = 7;
        public const uint PBT_APMRESUMEAUTOMATIC = 18;

        public event EventHandler<PowerEventArgs> PowerEventReceived;

        private IntPtr _registrationHandle = IntPtr.Zero;
        private DeviceNotifyCallbackRoutine _callbackDelegate;
        private bool _disposed;

        public PowerNotificationHandler()
        {
            // Keep reference to prevent GC
            _callbackDelegate = NativeCallback;

            var parms = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
            {
                Callback = _callbackDelegate,
                Context = IntPtr.Zero
            };

            // Allocate memory for the structure
            IntPtr pParms = Marshal.AllocHGlobal(Marshal.SizeOf<DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS>());
            try
            {
                // fDeleteOld is false because the block was just allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(parms, pParms, false);

                uint result = PowerRegisterSuspendResumeNotification(
                    DEVICE_NOTIFY_CALLBACK, 
                    pParms, 
                    out _registrationHandle);

                // A nonzero result is a Win32 error code; the constructor throws, and no handle is
                // kept for Dispose to unregister.
                if (result != 0)
                {
                    throw new InvalidOperationException($"PowerRegisterSuspendResumeNotification failed with error code {result}");
                }
            }
            finally
            {
                // The unmanaged copy of the parameters is freed on both the success and the
                // failure path.
                Marshal.FreeHGlobal(pParms);
            }
        }

        /// <summary>
        /// Passes the type on unchanged, for example 4 for suspend or 7 and 18 for the two resume
        /// kinds, and always reports 0 to the system.
        /// </summary>
        private uint NativeCallback(IntPtr context, uint type, IntPtr setting)
        {
            PowerEventReceived?.Invoke(this, new PowerEventArgs(type));
            return 0; // ERROR_SUCCESS
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running a second unregister after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both paths do the same work; _disposed makes any later call a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (_registrationHandle != IntPtr.Zero)
                {
                    try
                    {
                        PowerUnregisterSuspendResumeNotification(_registrationHandle);
                    }
                    catch (Exception)
                    {
                        // Don't rethrow in Dispose
                    }
                    // The handle is zeroed whether or not unregistering succeeded, so it is never
                    // passed to the native API twice.
                    _registrationHandle = IntPtr.Zero;
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Unregisters when the object is collected without Dispose having been called.
        /// </summary>
        ~PowerNotificationHandler()
        {
            Dispose(false);
        }
    }
}
