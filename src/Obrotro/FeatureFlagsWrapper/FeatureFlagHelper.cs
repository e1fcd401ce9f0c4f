/*===========================================================================
	FileName: FeatureFlagHelper.cs

	DESCRIPTION
		This is a managed wrapper for using the FeatureFlagHelperDLL exported functions.
===========================================================================*/

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Obrotro.FeatureFlagsWrapper
{
    /// <summary>
    /// Loads a native feature-flag library once per process and exposes its exported query
    /// functions as static C# methods. The static constructor runs Init, which tries three
    /// locations in turn: a caller-supplied folder, the folder of the running executable, and a
    /// path read from the registry for the process architecture. Once the library is loaded, Init
    /// looks up one export per FeatureFlagHelperMethods member by name and caches each pointer in
    /// _functions. Every public method then checks _isInitialized, finds its pointer, wraps it in a
    /// typed delegate and calls it. If any step fails or throws, the method logs a trace message
    /// and returns a per-method default value instead of propagating the error.
    /// </summary>
    public static class FeatureFlagHelper
    {
        public const string CWARegistryLocation = @"Software\Obrotro\Install\ICA Client";
        public const string CWALaunchLocation = @"InstallFolder";
        public const string Receiver = @"Receiver";
        public const string FeatureFlagHelperDLL = @"FeatureFlagHelper.dll";
        public const string FeatureFlagHelperPath = @"Software\Obrotro\Receiver\Modules\FeatureFlagHelper.dll";

        /// <summary>
        /// Module handle returned by LoadLibrary. Only Init writes it, and it stays IntPtr.Zero
        /// until one of the load attempts succeeds.
        /// </summary>
        static IntPtr _moduleHandle = IntPtr.Zero;
        /// <summary>
        /// Set only at the end of a successful Init. Every query method checks it first, and Init
        /// returns early when it is already true, so the export lookup runs at most once.
        /// </summary>
        static bool _isInitialized = false;
        /// <summary>
        /// Each member name is passed through ToString() to GetProcAddress, so it must match the
        /// exported symbol exactly, including case. The numeric values only serve as dictionary
        /// keys. A renamed or misspelled member leaves its pointer missing, and its wrapper then
        /// always returns the default.
        /// </summary>
        private enum FeatureFlagHelperMethods
        {
            isAuthmanLiteEnabled = 0,
            isLongLivedTokenEnabled,
            isConnectionLeaseEnabled,
            isIcaFileInMemoryEnabled,
            isSendNetworkInfoToCASEnabled,
            isDevicePostureEnabled,
            isSeamlessZtnaSsoEnabled,
            isCwaToSraIpcEnabled,
            isCwaToSraCloudStoreEnabled,
            isCommonGacsLibraryFlowEnabled,
            isHTTPRedirectionEnabled,
            isUserAgentControllerEnabled,
            isTokenStoringEnabled,
            isConfigAccountFromSelfServiceEnabled,
            isSoftwareRenderingEnabledforSelfService,
            isAnalyticsBufferingEnabled,
            isAccountMigrationEnabled,
            isEdgeWebviewEnabled,
            isOverLayGreyScreenRemovalEnabled,
            isJumpListSupportEnabled,
            isStartMenuActionsSupportEnabled,
            isReconnectionPromptEnabled,
            isNewLaunchExpEnabled,
            isPerformanceInstrumentationEnabled,
            isAppProtectionAntiDllInjectionEnabled,
            isAppProtectionHealthCheckerEnabled,
            isAppProtectionEventsToDirectorEnabled,
            isQuickDesktopLaunchEnabled,
            isLaunchCEBFromWSUIEnabled,
            isDesktopViewerPowerSavingEnabled,
            isNewLaunchExperienceForSFEnabled,
            isCompressedGroupsEnabled,
            isDesktopShortcutsViaWSUIEnabled,
            isQuickDesktopLaunchForSFEnabled,
            isUnifiedAuthenticationEnabled,
            isAADSSOEnabled,
            isAuthenticatedGACSSupportEnabled,
            isAuthenticatedGACSSupportForOnPremPostAuthEnabled,
            isSelfServicePerfImprovementEnabled,
            isBrowserModeForCloudEnabled,
            isOnPremFTUPerfImprovementEnabled,
            isStaLeaseFallbackEnabled,
            isLocalAppProtectionEnabled,
            isChromiumTabStyleEnabled,
            isGoNativeForCloudEnabled,
            isResumableDownloadEnabled,
            isMultiStoreGACSSupportEnabled,
            isSingleStoreHybridGACSSupportEnabled,
            isGacsHybridForBeEnabled,
            isBatchingFilesForShieldEnabled,
            isVisuallyReadyNotificationsEnabled,
            isSimplifyBeaconLogicEnabled,
            isWorkspaceRestarterEnabled,
            isConnectionStrengthIndicatorEnabled,
            isOfflineAvailabilityIndicatorEnabled,
            isSentryForLaunchFailureEnabled,
            isSentryForAmEnabled,
            isScheduledAutoUpdateEnabled,
            isDiagnosticToolAsAdminEnabled,
            isDSAuthResiliencyEnabled,
            isGatewayDNSCachingEnabled,
            isActiveUserUpdateFeatureEnabled,
            isSentryForKernelCrashEnabled,
            isSentryForClientEnabled,
            isUdtRetryThreadEnabled,
            isAudioPLCEnabled,
            isResetSSLContextOnLogonEnabled,
            isPrinterMonitoringForClientEnabled,
            isInSessionReconnectEnabled,
            isPopSurveyEnabled,
            isWebLogOffSupportEnabled,
            isUsbRestartDeviceV2Enabled,
            isNewEndPointSettingsUIEnabled,
            isNewInSessionSettingsUIEnabled,
            isNewSettingsUIEnabled,
            isHdxDirectIntelligentRoutingEnabled,
            /// <summary>
            /// Members from here to the end of the enum back the wrappers that take arguments, so
            /// each needs its own delegate type rather than StandardDelegate.
            /// </summary>
            isVdgusbnV2Enabled,
            /* util functions */
            isFeatureEnabled,
            isSentryCrashReportingEnabled,
            getFeatureFlagStringValue,
            getFeatureFlagDwordValue,
            GetUpdaterChannelingConfig,
            isSilentAutoUpdateEnabled,
            getPluginsFeatureFlagStatusForCsharp,
            GetSelectedUpdaterChannelFromLD,
            useCEBFeatureFlags,
            isAutoUpdateV2Enabled,
            isAotLogCollectionEnabled,
            /// <summary>
            /// These three exports take the flag name as a plain string plus an impersonation flag
            /// and a session token. They back the generic IsFeatureFlagEnabled, GetFeatureFlagDword
            /// and GetFeatureFlagString.
            /// </summary>
            IsFeatureFlagEnabled,
            GetFeatureFlagDword,
            GetFeatureFlagString
        };

        /// <summary>
        /// Crosses the native boundary as a 32-bit integer, so FLAG_FOUND is 0 and FLAG_NOTFOUND is
        /// 1. The native side must use the same numbers for the found checks to work.
        /// </summary>
        private enum FEATURE_FLAG_STATUS
        {
            FLAG_FOUND,
            FLAG_NOTFOUND
        };
        
        /// <summary>
        /// Maps each export to its resolved address. Exports that GetProcAddress could not find
        /// have no entry, which is how callers detect a missing function.
        /// </summary>
        static readonly Dictionary<FeatureFlagHelperMethods, IntPtr> _functions =
            new Dictionary<FeatureFlagHelperMethods, IntPtr>();

        
        /// <summary>
        /// The search-path attribute governs how kernel32 itself is located. The lpFileName passed
        /// in is a full path built by Init, so the library is loaded from that exact file.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPWStr)] string lpFileName);

        /// <summary>
        /// Declared Ansi with ExactSpelling because kernel32 exports only the single-byte
        /// GetProcAddress, whose procName is an ANSI string. No wide variant exists to bind to.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        
        /// <summary>
        /// Shape shared by every parameterless bool export. The bool return uses the default 4-byte
        /// Win32 BOOL marshaling, so any non-zero native result reads as true.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool StandardDelegate();

        /// <summary>
        /// The key travels as a read-only wide string. The status is passed by reference so the
        /// native code can report whether the flag exists separately from its enabled value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate bool Delegate_isFeatureEnabled([In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey, ref FEATURE_FLAG_STATUS FeatureFlagStatus);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool Delegate_isSentryCrashReportingEnabled([In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded); 

        /// <summary>
        /// The caller owns strFlagVal and passes its capacity in FlagValSize. The native code
        /// writes the value into that buffer and returns whether the key was found.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate FEATURE_FLAG_STATUS Delegate_getFeatureFlagStringValue( [In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey,
                                                                    [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagVal,
                                                                    int FlagValSize );

        /// <summary>
        /// Returns the numeric flag value and reports presence through the by-ref status. The
        /// session token is passed through unchanged, and callers pass IntPtr.Zero when they have
        /// none.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate int Delegate_getFeatureFlagDwordValue( [In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey,
                                                                    ref FEATURE_FLAG_STATUS FeatureFlagStatus,
                                                                    [In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded, 
                                                                    IntPtr hSessionToken );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int Delegate_GetUpdaterChannelingConfig([In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool Delegate_isSilentAutoUpdateEnabled([In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);

        /// <summary>
        /// pluginIds goes in as an array of wide-string pointers, and pluginStatus is an Out array
        /// of 4-byte BOOLs that the native code fills. Both must hold pluginCount elements.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void Delegate_getPluginsFeatureFlagStatusForCsharp(
            int pluginCount,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] pluginIds,
            [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] pluginStatus,
            [In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);


        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int Delegate_GetSelectedUpdaterChannelFromLD([In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);


        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void Delegate_useCEBFeatureFlags();


        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool Delegate_isAutoUpdateV2Enabled([In, MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded);

        /// <summary>
        /// The bool has no [In] here, which matches the default direction for a by-value parameter,
        /// so it marshals the same as in the other delegates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool Delegate_isAotLogCollectionEnabled([MarshalAs(UnmanagedType.Bool)] bool isProcessImpersonationNeeded, IntPtr hSessionToken);
        

        /* New set of functions */
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool Delegate_IsFeatureFlagEnabled([In, MarshalAs(UnmanagedType.LPWStr)] string flagName, bool bIsProcessImpersonationNeeded, IntPtr hSessionToken);

        /// <summary>
        /// The new-style delegates take the flag name as a string rather than a StringBuilder.
        /// Their unannotated bool parameters marshal as 4-byte BOOLs by default.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate uint Delegate_GetFeatureFlagDword([In, MarshalAs(UnmanagedType.LPWStr)] string flagName, bool bIsProcessImpersonationNeeded, IntPtr hSessionToken);

        /// <summary>
        /// The return value is a status code, which GetFeatureFlagString treats as success only
        /// when it is 0. The value itself arrives in pstrFlagValue, which holds up to
        /// iFlagValueBuffSize characters.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int Delegate_GetFeatureFlagString( [In, MarshalAs(UnmanagedType.LPWStr)] string flagName,
                                                    [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pstrFlagValue,
                                                    int iFlagValueBuffSize,
                                                    bool bIsProcessImpersonationNeeded,
                                                    IntPtr hSessionToken);
        /// <summary>
        /// Runs on first access to any member, so callers never need to call Init themselves. If
        /// this attempt fails, _isInitialized stays false, and a later explicit Init(path) can
        /// still load the library.
        /// </summary>
        static FeatureFlagHelper()
        {
            Init();
        }
        /// <summary>
        /// Reads valueName from the FeatureFlagHelperPath key, trying HKLM before HKCU. It returns
        /// an empty string when neither key exists, the value is absent or empty, or the read
        /// throws.
        /// </summary>
        static string GetModulePath(string valueName)
        {
            var sDefaultVal = string.Empty;
            string sPath = string.Empty;
            RegistryKey key = null;

            try
            {
                // Only when the machine-wide key is missing is the per-user key consulted. A
                // machine key that exists without the value does not fall back to HKCU.
                key = Registry.LocalMachine.OpenSubKey(FeatureFlagHelperPath);
                if (key == null)
                {
                    key = Registry.CurrentUser.OpenSubKey(FeatureFlagHelperPath);
                }

                // A missing key gives null through the null-conditional, and a missing value gives
                // the empty default. A value stored as a DWORD makes the string cast throw
                // InvalidCastException, which the catch turns into an empty path.
                sPath = (string)key?.GetValue(valueName, sDefaultVal) ?? sDefaultVal;
                if (string.IsNullOrEmpty(sPath))
                {
                    Trace.WriteLine("ERROR: Couldn't read FeatureFlagHelper dll registry path");
                }
            }
            catch
            {
                sPath = sDefaultVal;
                Trace.WriteLine("ERROR: Couldn't read FeatureFlagHelper dll registry path due to exception");
            }
            finally
            {
                // Closes whichever hive's key was opened, on both the success and the exception
                // paths.
                key?.Close();
            }
            
            return sPath;
        }

        /// <summary>
        /// Maps the process architecture to the registry value name. X64 gives "X64" and Arm64
        /// gives "ARM64". Every other value, including X86 and 32-bit Arm, gives "X86", so a 32-bit
        /// Arm process reads the X86 path.
        /// </summary>
        static string GetModulePathName()
        {
            string modulesPathName = "";
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X64:
                    modulesPathName = "X64";
                    break;
                case Architecture.Arm64:
                    modulesPathName = "ARM64";
                    break;
                default:
                    modulesPathName = "X86";
                    break;
            }

            return modulesPathName;
        }

        /// <summary>
        /// Tries up to three load locations in order and stops at the first LoadLibrary call that
        /// returns a handle. On success it resolves every export, marks the class initialized and
        /// returns true. It returns false if nothing loads or an exception is thrown.
        /// </summary>
        public static bool Init(string path="")
        {
            try
            {
                // Makes repeated calls cheap. It also means that once the static constructor has
                // succeeded, a path passed here later is ignored and the already loaded library
                // stays in use.
                if (_isInitialized)
                {
                    return true;
                }

                // With the default empty path this step is skipped. Otherwise the DLL file name is
                // appended, so path must be a folder. For example, C:\App becomes
                // C:\App\FeatureFlagHelper.dll.
                if (!string.IsNullOrEmpty(path))
                {
                    _moduleHandle = LoadLibrary(Path.Combine(path, FeatureFlagHelperDLL));
                }

                // Second attempt, reached only when no path was given or that load failed.
                // MainModule.FileName is the executable's full path, so its directory is where the
                // DLL is looked for.
                if (_moduleHandle == IntPtr.Zero)
                {
                    // try to load it from client side folder.
                    using (Process currentProcess = Process.GetCurrentProcess())
                    {
                        // MainModule can throw for some processes. The outer catch handles that,
                        // and the registry attempt is then never reached.
                        string sClientPath = currentProcess.MainModule?.FileName ?? string.Empty;
                        if(!string.IsNullOrEmpty(sClientPath))
                        {
                            // if input is a file, get directory path.
                            sClientPath = Path.GetDirectoryName(sClientPath) ?? string.Empty;
                        }

                        if (!string.IsNullOrEmpty(sClientPath))
                        {
                            // Dll should be copied to the Client folder as a part of the build
                            sClientPath = Path.Combine(sClientPath, FeatureFlagHelperDLL);

                            _moduleHandle = LoadLibrary(sClientPath);
                        }
                    }
                }

                // Last attempt: the registry value named after the process architecture must hold
                // a full path to the DLL, because it is passed to LoadLibrary as is.
                if (_moduleHandle == IntPtr.Zero)
                {
                    var sLocalModulePath = GetModulePath(GetModulePathName());
                    if (!string.IsNullOrEmpty(sLocalModulePath))
                    {
                        _moduleHandle = LoadLibrary(sLocalModulePath);
                    }
                }

                if (_moduleHandle == IntPtr.Zero)
                {
                    Trace.WriteLine("ERROR: FeatureFlagHelper.dll could not be loaded.");
                    return false;
                }

                if (_moduleHandle != IntPtr.Zero)
                {
                    // Walks every enum member, including the utility entries. A missing export is
                    // logged and skipped rather than failing Init, so one absent function only
                    // affects its own wrapper.
                    foreach (FeatureFlagHelperMethods method in Enum.GetValues(typeof(FeatureFlagHelperMethods)))
                    {
                        IntPtr ptr = GetProcAddress(_moduleHandle, method.ToString() /* the function name */);
                        if (ptr != IntPtr.Zero)
                        {
                
                            _functions[method] = ptr; // store the function pointer into functions
                        }
                        else
                        {
                            Trace.WriteLine($"ERROR: Function {method} not found in {FeatureFlagHelperDLL}.");
                        }
                    }
                    // Set even when some exports were missing, so later calls to those wrappers
                    // fall through to their defaults via the TryGetValue check.
                    _isInitialized = true;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Exception occurred while loading feature flag handlers: " + ex.Message);
            }

            return false;
        }

        /* A little helper + generic delegation to avoid lot of variable declaration for simple function pointers */
        private static bool StandardCallHelper(FeatureFlagHelperMethods method, bool defaultValue = false)
        {
            // Shared body for the parameterless bool wrappers. It returns defaultValue when the
            // class is uninitialized, the export is missing or the call throws, and returns the
            // native result otherwise.
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return defaultValue;
                }

                // TryGetValue here, rather than indexing, avoids a KeyNotFoundException for
                // exports that Init could not resolve.
                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return defaultValue; // Return the default value if the function pointer is not found
                }

                // A new managed delegate is built around the cached pointer on each call. The
                // delegate only lives for this call, and the native function itself stays loaded
                // through the module handle.
                var handler = Marshal.GetDelegateForFunctionPointer<StandardDelegate>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return defaultValue;
                }

                return handler();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return defaultValue;
        }

        /* Function execution will update as name matches with dll functions exported */
        public static bool isAuthmanLiteEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isAuthmanLiteEnabled, true);

        /// <summary>
        /// Each wrapper in this block passes its own default, used only when the native call cannot
        /// be made. Here an unloaded library reports the flag as enabled.
        /// </summary>
        public static bool isLongLivedTokenEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isLongLivedTokenEnabled, true);

        public static bool isConnectionLeaseEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isConnectionLeaseEnabled, true);

        /// <summary>
        /// Defaults to false, so when the library is missing or lacks this export the flag reads as
        /// disabled. Wrappers that pass true behave the opposite way.
        /// </summary>
        public static bool isIcaFileInMemoryEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isIcaFileInMemoryEnabled, false);

        public static bool isSendNetworkInfoToCASEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isSendNetworkInfoToCASEnabled, false);

        public static bool isDevicePostureEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isDevicePostureEnabled, false);

        public static bool isSeamlessZtnaSsoEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isSeamlessZtnaSsoEnabled, false);

        public static bool isCwaToSraIpcEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isCwaToSraIpcEnabled, false);

        public static bool isCwaToSraCloudStoreEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isCwaToSraCloudStoreEnabled, false);

        public static bool isCommonGacsLibraryFlowEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isCommonGacsLibraryFlowEnabled, false);

        /// <summary>
        /// Falls back to true. This wrapper and those for isUserAgentControllerEnabled,
        /// isTokenStoringEnabled and isConfigAccountFromSelfServiceEnabled all read as enabled
        /// without the library.
        /// </summary>
        public static bool isHTTPRedirectionEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isHTTPRedirectionEnabled, true);

        public static bool isUserAgentControllerEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isUserAgentControllerEnabled, true);

        public static bool isTokenStoringEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isTokenStoringEnabled, true);

        public static bool isConfigAccountFromSelfServiceEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isConfigAccountFromSelfServiceEnabled, true);

        /// <summary>
        /// Falls back to false, unlike the true defaults on either side, so changing defaults here
        /// changes behaviour only for hosts where the library failed to load.
        /// </summary>
        public static bool isSoftwareRenderingEnabledforSelfService()
            => StandardCallHelper(FeatureFlagHelperMethods.isSoftwareRenderingEnabledforSelfService, false);

        public static bool isAnalyticsBufferingEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isAnalyticsBufferingEnabled, true);

        public static bool isAccountMigrationEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isAccountMigrationEnabled, false);

        public static bool isEdgeWebviewEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isEdgeWebviewEnabled, true);

        public static bool isOverLayGreyScreenRemovalEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isOverLayGreyScreenRemovalEnabled, true);

        public static bool isJumpListSupportEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isJumpListSupportEnabled, false);

        public static bool isStartMenuActionsSupportEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isStartMenuActionsSupportEnabled, false);

        public static bool isReconnectionPromptEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isReconnectionPromptEnabled, false);

        public static bool isNewLaunchExpEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isNewLaunchExpEnabled, false);

        public static bool isPerformanceInstrumentationEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isPerformanceInstrumentationEnabled, false);

        public static bool isAppProtectionAntiDllInjectionEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isAppProtectionAntiDllInjectionEnabled, false);

        public static bool isAppProtectionHealthCheckerEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isAppProtectionHealthCheckerEnabled, true);

        public static bool isAppProtectionEventsToDirectorEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isAppProtectionEventsToDirectorEnabled, true);

        public static bool isQuickDesktopLaunchEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isQuickDesktopLaunchEnabled, false);

        public static bool isLaunchCEBFromWSUIEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isLaunchCEBFromWSUIEnabled, false);

        public static bool isDesktopViewerPowerSavingEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isDesktopViewerPowerSavingEnabled, false);

        public static bool isNewLaunchExperienceForSFEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isNewLaunchExperienceForSFEnabled, false);

        public static bool isCompressedGroupsEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isCompressedGroupsEnabled, false);

        public static bool isDesktopShortcutsViaWSUIEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isDesktopShortcutsViaWSUIEnabled, false);

        public static bool isQuickDesktopLaunchForSFEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isQuickDesktopLaunchForSFEnabled, false);

        public static bool isUnifiedAuthenticationEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isUnifiedAuthenticationEnabled, false);

        public static bool isAADSSOEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isAADSSOEnabled, false);

        public static bool isAuthenticatedGACSSupportEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isAuthenticatedGACSSupportEnabled, false);

        public static bool isAuthenticatedGACSSupportForOnPremPostAuthEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isAuthenticatedGACSSupportForOnPremPostAuthEnabled, false);

        public static bool isSelfServicePerfImprovementEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isSelfServicePerfImprovementEnabled, false);

        public static bool isBrowserModeForCloudEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isBrowserModeForCloudEnabled, false);

        public static bool isOnPremFTUPerfImprovementEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isOnPremFTUPerfImprovementEnabled, false);

        public static bool isStaLeaseFallbackEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isStaLeaseFallbackEnabled, false);

        public static bool isLocalAppProtectionEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isLocalAppProtectionEnabled, false);

        public static bool isChromiumTabStyleEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isChromiumTabStyleEnabled, false);

        /// <summary>
        /// isGoNativeForCloudEnabled and isResumableDownloadEnabled fall back to true, while the
        /// neighbouring GACS-related wrappers fall back to false.
        /// </summary>
        public static bool isGoNativeForCloudEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isGoNativeForCloudEnabled, true);

        public static bool isResumableDownloadEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isResumableDownloadEnabled, true);

        public static bool isMultiStoreGACSSupportEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isMultiStoreGACSSupportEnabled, false);

        public static bool isSingleStoreHybridGACSSupportEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isSingleStoreHybridGACSSupportEnabled, false);

        public static bool isGacsHybridForBeEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isGacsHybridForBeEnabled, false);

        public static bool isBatchingFilesForShieldEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isBatchingFilesForShieldEnabled, false);

        public static bool isVisuallyReadyNotificationsEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isVisuallyReadyNotificationsEnabled, false);

        public static bool isSimplifyBeaconLogicEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isSimplifyBeaconLogicEnabled, false);

        /// <summary>
        /// This wrapper and the four after it fall back to true, so they stay on when the library
        /// cannot be called.
        /// </summary>
        public static bool isWorkspaceRestarterEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isWorkspaceRestarterEnabled, true);

        public static bool isConnectionStrengthIndicatorEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isConnectionStrengthIndicatorEnabled, true);

        public static bool isOfflineAvailabilityIndicatorEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isOfflineAvailabilityIndicatorEnabled, true);

        public static bool isSentryForLaunchFailureEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isSentryForLaunchFailureEnabled, true);

        public static bool isSentryForAmEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isSentryForAmEnabled, true);

        public static bool isScheduledAutoUpdateEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isScheduledAutoUpdateEnabled, false);

        public static bool isDiagnosticToolAsAdminEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isDiagnosticToolAsAdminEnabled, false);

        public static bool isDSAuthResiliencyEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isDSAuthResiliencyEnabled, false);

        public static bool isGatewayDNSCachingEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isGatewayDNSCachingEnabled, true);

        public static bool isActiveUserUpdateFeatureEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isActiveUserUpdateFeatureEnabled, true);

        public static bool isSentryForKernelCrashEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isSentryForKernelCrashEnabled, true);

        public static bool isSentryForClientEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isSentryForClientEnabled, true);

        public static bool isUdtRetryThreadEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isUdtRetryThreadEnabled, true);

        public static bool isAudioPLCEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isAudioPLCEnabled, true);

        public static bool isResetSSLContextOnLogonEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isResetSSLContextOnLogonEnabled, false);

        public static bool isPrinterMonitoringForClientEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isPrinterMonitoringForClientEnabled, true);

        public static bool isInSessionReconnectEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isInSessionReconnectEnabled, false);

        public static bool isPopSurveyEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isPopSurveyEnabled, false);

        public static bool isWebLogOffSupportEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isWebLogOffSupportEnabled, true);

        public static bool isUsbRestartDeviceV2Enabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isUsbRestartDeviceV2Enabled, false);

        public static bool isNewEndPointSettingsUIEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isNewEndPointSettingsUIEnabled, false);

        public static bool isNewInSessionSettingsUIEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isNewInSessionSettingsUIEnabled, false);

        public static bool isNewSettingsUIEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isNewSettingsUIEnabled, false);

        public static bool isHdxDirectIntelligentRoutingEnabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isHdxDirectIntelligentRoutingEnabled, false);

        /// <summary>
        /// Last parameterless wrapper. A new one needs a matching enum member whose name equals the
        /// export, plus a line like this choosing its default.
        /// </summary>
        public static bool isVdgusbnV2Enabled()
            => StandardCallHelper(FeatureFlagHelperMethods.isVdgusbnV2Enabled, false);


        /* SPECIAL FUNCTIONS */
        /*added a chance to get whole flag Inforamation , whether the flag exists or not from the query.. Initially that was hidden*/
        public static bool isFeatureEnabled(string strFeatureKey, ref bool found)
        {
            // Both the result and found start false, so every early return reports the flag as
            // disabled and not found, as if it did not exist.
            bool bEnabled = false;
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isFeatureEnabled;
            found = false;    
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return bEnabled;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return bEnabled;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_isFeatureEnabled>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return bEnabled;
                }

                // Pre-set to FLAG_NOTFOUND so that if the native code leaves the status untouched,
                // found stays false.
                FEATURE_FLAG_STATUS FeatureFlagStatus = FEATURE_FLAG_STATUS.FLAG_NOTFOUND;
                // The key is wrapped in a StringBuilder only because the delegate declares one. It
                // is marshaled as an input-only wide string.
                bEnabled = handler(new StringBuilder(strFeatureKey), ref FeatureFlagStatus);
                found = (FeatureFlagStatus == FEATURE_FLAG_STATUS.FLAG_FOUND);
                return bEnabled;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return bEnabled;
        }

        public static bool isSentryCrashReportingEnabled(bool isProcessImpersonationNeeded = false)
        {
            // Unlike most wrappers this one defaults to true, so any failure to reach the library
            // reports crash reporting as enabled.
            bool bEnabled = true;
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isSentryCrashReportingEnabled;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return bEnabled;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return bEnabled;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_isSentryCrashReportingEnabled>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return bEnabled;
                }

                // The impersonation flag is forwarded as a 4-byte BOOL. Its effect depends
                // entirely on the native implementation.
                return handler(isProcessImpersonationNeeded);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return bEnabled;
        }

        /* Sends feature key value back */
        public static string getFeatureFlagStringValue(string strFeatureKey, ref bool found)
        {
            // Empty string is returned on every failure path. found stays false, so callers can
            // tell "no library" from "found but empty" only through found.
            string sRetVal = string.Empty;
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.getFeatureFlagStringValue;
            found = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return sRetVal;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return sRetVal;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_getFeatureFlagStringValue>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return sRetVal;
                }

                // Fixed 256-character buffer. Its size is passed alongside, so the native code
                // knows how many characters it may write.
                int iFlagValueBuffSize = 256;
                StringBuilder sbFlagKey = new StringBuilder(strFeatureKey);
                StringBuilder pstrFlagValue = new StringBuilder(iFlagValueBuffSize);

                // found reflects only the returned status. The buffer is returned on the next line
                // whether or not the key was found, so callers should check found before trusting
                // the text.
                found = (handler(sbFlagKey, pstrFlagValue, iFlagValueBuffSize) == FEATURE_FLAG_STATUS.FLAG_FOUND);

                return pstrFlagValue.ToString();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return sRetVal;
        }

        public static int getFeatureFlagDwordValue(string strFeatureKey, ref bool found, bool isProcessImpersonationNeeded = false, IntPtr hSessionToken=default(IntPtr))
        {
            // Zero is both the failure result and a possible real value. The found flag is the
            // only way to tell them apart.
            int iRetVal = 0;
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.getFeatureFlagDwordValue;
            found = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return iRetVal;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return iRetVal;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_getFeatureFlagDwordValue>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return iRetVal;
                }

                StringBuilder sbFlagKey = new StringBuilder(strFeatureKey);
                FEATURE_FLAG_STATUS FeatureFlagStatus = FEATURE_FLAG_STATUS.FLAG_NOTFOUND;
                // hSessionToken defaults to IntPtr.Zero and is passed through unchanged along with
                // the impersonation flag.
                iRetVal = handler(sbFlagKey, ref FeatureFlagStatus, isProcessImpersonationNeeded, hSessionToken);
                found = (FeatureFlagStatus == FEATURE_FLAG_STATUS.FLAG_FOUND);
                return iRetVal;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return iRetVal;
        }

        /* Returns different channel value as per user preference */
        public static int GetUpdaterChannelingConfig(bool isProcessImpersonationNeeded=false)
        {
            // Returns 0 when the library cannot be called. GetSelectedUpdaterChannelFromLD uses 1
            // as its default instead.
            int iRetVal = 0;
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetUpdaterChannelingConfig;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return iRetVal;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return iRetVal;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_GetUpdaterChannelingConfig>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return iRetVal;
                }

                return handler(isProcessImpersonationNeeded);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return iRetVal;
        }

        /* this is a wrapper over isSilentAutoUpdateEnabled.. It needs bIsProcessImpersonationNeeded */
        public static bool isSilentAutoUpdateEnabled(bool isProcessImpersonationNeeded=false)
        {
            // Disabled by default on every failure path. Only a successful native call can return
            // true.
            bool bEnabled = false;
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isSilentAutoUpdateEnabled;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return bEnabled;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return bEnabled;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_isSilentAutoUpdateEnabled>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return bEnabled;
                }

                return handler(isProcessImpersonationNeeded);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return bEnabled;
        }

        // use this method with 'true' for isProcessImpersonationNeeded when you want to get Feature flag status from SSP process
        // By default, we will assume the getFeatureFlagStatus is called by SSP process i.e.,  isProcessImpersonationNeeded is true
        public static void GetPluginsFeatureFlagStatus(List<string> pluginIds, ref Dictionary<string, bool> dictOfPlugins, bool isProcessImpersonationNeeded=true)
        {
            // Fills dictOfPlugins with one entry per plugin id. Entries start as true and are
            // overwritten with the native results when the call succeeds. The caller's dictionary
            // reference is always replaced, never merged into.
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.getPluginsFeatureFlagStatusForCsharp;
            // A null or empty list replaces the caller's dictionary with a new empty one before
            // any native work.
            if (pluginIds == null || pluginIds.Count == 0)
            {
                Trace.TraceError($"No plugin Ids were provided to {method}.");
                dictOfPlugins = new Dictionary<string, bool>();
                return;
            }

            // ToDictionary runs outside the try, so duplicate ids (ArgumentException) or a null id
            // (ArgumentNullException) propagate to the caller. This dictionary and dictOfPlugins
            // are the same object, so the loop below updates both.
            Dictionary<string,bool> defaultpluginFeatureStatus = pluginIds.ToDictionary(pluginId => pluginId, pluginId => true); /* feature flags are default enabled*/
            dictOfPlugins = defaultpluginFeatureStatus;

            try
            {
                // Early returns from here leave every plugin mapped to true, the enabled default
                // built above.
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_getPluginsFeatureFlagStatusForCsharp>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return;
                }

                // The result array is sized to the list so that pluginIds.ToArray() and
                // featureFlags line up index by index with pluginCount.
                int pluginCount = pluginIds.Count;
                bool[] featureFlags = new bool[pluginCount];

                // get all the feature flags of the plugins
                handler(pluginCount, pluginIds.ToArray(), featureFlags, isProcessImpersonationNeeded);
                
                // populate the C# dictionary with the status
                for (int i = 0; i < pluginCount; i++)
                {
                    string pluginName = pluginIds[i];
                    bool featureFlagStatus = featureFlags[i];
                    dictOfPlugins[pluginName] = featureFlagStatus;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
                dictOfPlugins = defaultpluginFeatureStatus;
            }
        }

        /* Looks for workspace ring configuration for channelling for updater */
        public static int GetSelectedUpdaterChannelFromLD(bool isProcessImpersonationNeeded=false)
        {
            // Returns 1 rather than 0 when the library cannot be called, so channel selection
            // falls back to that value.
            int iRetVal = 1;
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetSelectedUpdaterChannelFromLD;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return iRetVal;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return iRetVal;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_GetSelectedUpdaterChannelFromLD>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return iRetVal;
                }

                return handler(isProcessImpersonationNeeded);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return iRetVal;
        }

        /* Use this function to notify feature flag library we want to consider not menu mode featured */
        public static void useCEBFeatureFlags()
        {
            // Has no result. Failures are only traced, so the caller cannot tell whether the
            // native call ran.
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.useCEBFeatureFlags;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_useCEBFeatureFlags>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return;
                }

                handler();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }
            
        }

        /* Checks if the client ready for new Updater workflow */
        public static bool isAutoUpdateV2Enabled(bool isProcessImpersonationNeeded=false)
        {
            // Disabled by default, so an unloaded library keeps callers off the path gated by this
            // flag.
            bool bEnabled = false;
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isAutoUpdateV2Enabled;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return bEnabled;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return bEnabled;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_isAutoUpdateV2Enabled>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return bEnabled;
                }

                return handler(isProcessImpersonationNeeded);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return bEnabled;
        }

        public static bool isAotLogCollectionEnabled(bool isProcessImpersonationNeeded = false, IntPtr hSessionToken=default(IntPtr))
        {
            // Disabled by default. The session token is forwarded unchanged, and IntPtr.Zero is
            // passed when the caller gives none.
            bool bEnabled = false;
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.isAotLogCollectionEnabled;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return bEnabled;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return bEnabled;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_isAotLogCollectionEnabled>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return bEnabled;
                }

                return handler(isProcessImpersonationNeeded, hSessionToken);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return bEnabled;
        }
        // Added these functions to check for the genric flags

        public static bool IsFeatureFlagEnabled(string flagName, bool bIsProcessImpersonationNeeded = false, IntPtr hSessionToken = default(IntPtr))
        {
            // Generic boolean query by flag name. It returns false both when the flag is off and
            // when the library cannot be called, so the two cases cannot be told apart here.
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.IsFeatureFlagEnabled;
            bool bRetVal = false;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return bRetVal;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return bRetVal;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_IsFeatureFlagEnabled>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return bRetVal;
                }

                // flagName is marshaled directly as a wide string. A null name reaches the native
                // code as a null pointer.
                return handler(flagName, bIsProcessImpersonationNeeded, hSessionToken);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return bRetVal;
        }

        public static uint GetFeatureFlagDword(string flagName, bool bIsProcessImpersonationNeeded = false, IntPtr hSessionToken = default(IntPtr))
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetFeatureFlagDword;
            // Zero doubles as the failure result, so a flag whose stored value is 0 cannot be told
            // apart from a failed call.
            uint dwRetVal = 0;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return dwRetVal;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return dwRetVal;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_GetFeatureFlagDword>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return dwRetVal;
                }

                return handler(flagName, bIsProcessImpersonationNeeded, hSessionToken);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return dwRetVal;
        }

        /// <summary>
        /// bufferSize counts characters, with a default of 260. A negative size makes the
        /// StringBuilder constructor throw, and the catch turns that into an empty string.
        /// </summary>
        public static string GetFeatureFlagString(string flagName, int bufferSize = 260, bool isProcessImpersonationNeeded = false, IntPtr hSessionToken = default(IntPtr))
        {
            FeatureFlagHelperMethods method = FeatureFlagHelperMethods.GetFeatureFlagString;
            string sRetVal = string.Empty;
            try
            {
                if (!_isInitialized)
                {
                    Trace.TraceError("FeatureFlagHelper is not initialized.");
                    return sRetVal;
                }

                if (!_functions.TryGetValue(method, out IntPtr ptr))
                {
                    Trace.TraceError($"Function pointer for {method} was not found.");
                    return sRetVal;
                }

                var handler = Marshal.GetDelegateForFunctionPointer<Delegate_GetFeatureFlagString>(ptr);
                if (handler == null)
                {
                    Trace.TraceError($"Failed to get delegate for {method}.");
                    return sRetVal;
                }

                // The capacity and the size passed to the native code are the same number, so the
                // native code is told exactly how much room the buffer has.
                StringBuilder sbFlagValue = new StringBuilder(bufferSize);
                int result = handler(flagName, sbFlagValue, bufferSize, isProcessImpersonationNeeded, hSessionToken);
                // Any nonzero status discards the buffer contents and returns an empty string, so
                // a too-small buffer or a missing flag both read as empty.
                return (result == 0) ? sbFlagValue.ToString() : sRetVal;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception while trying to execute function {method}: {ex}");
            }

            return sRetVal;
        }

    }
}
