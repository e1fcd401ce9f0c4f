/*
 * Starts the feature-flag updater executable from the client install folder on a background
 * thread, so the caller never waits for the file check or the process launch. Errors are logged
 * and never reach the caller. The process is only started: nothing waits for it to exit or reads
 * its result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Dazzle.DeliveryServicesClient;
using Dazzle.Logger;
using Microsoft.VisualBasic.CompilerServices;
using Shared;

namespace Dazzle.DeliveryServicesClient
{
    internal class FeatureFlagUpdaterHelper
    {
        private const string FeatureFlagUpdaterProcess = @"\CWAFeatureFlagUpdaterV2.exe";
        public static void RunFeatureFlagUpdaterProcess()
        {
            try
            {
                new Thread(() =>
                {
                    // Errors here are on the background thread, out of reach of the catch below,
                    // so they are logged here.
                    try
                    {
                        var clientPath = ConfigUtils.GetIcaClientInstallPath();
                        if (!string.IsNullOrEmpty(clientPath))
                        {
                            // The executable path is the install path with "Receiver" appended,
                            // then the file name, which carries its own leading backslash. If the
                            // install path ends in a separator, the result is that folder's
                            // Receiver subfolder plus the executable name.
                            clientPath += "Receiver";

                            string featureFlagUpdaterV2ExeFullPath = clientPath + FeatureFlagUpdaterProcess;
                            // If the executable is absent, the thread ends quietly and logs
                            // nothing.
                            if (File.Exists(featureFlagUpdaterV2ExeFullPath))
                            {
                                // Disposing the Process object only releases its handle. The
                                // started executable keeps running, and the thread ends right
                                // after Start.
                                using (Process process = new Process())
                                {
                                    // Configure the process using the StartInfo properties.
                                    process.StartInfo.UseShellExecute = false;
                                    process.StartInfo.FileName = featureFlagUpdaterV2ExeFullPath;
                                    // CreateNoWindow is honoured only because UseShellExecute is
                                    // false.
                                    process.StartInfo.CreateNoWindow = true;
                                    process.Start();
                                    Tracer.Misc.Trace("CWAFeatureFlagUpdaterV2.exe started successfully from path {0}", featureFlagUpdaterV2ExeFullPath);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.Misc.Error(ex, "Error running CWAFeatureFlagUpdaterV2 process");
                    }
                })
                { IsBackground = true }.Start();
            }
            catch (Exception ex)
            {
                // Reached only if creating or starting the thread fails. Errors inside the thread
                // are handled by the inner catch.
                Tracer.Misc.Error(ex, "Error running CWAFeatureFlagUpdaterV2 process");
            }
        }
    }
}
