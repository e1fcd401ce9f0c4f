using System;
using System.IO;

namespace Dazzle.Logger
{
    /// <summary>
    /// The trace categories of the library. Every category writes to one log file: the path in
    /// DAZZLE_LOG_FILE, or Dazzle.DeliveryServicesClient.log in the temp folder.
    /// </summary>
    public static class Tracer
    {
        public static readonly TraceCategory DServices = new TraceCategory("DServices");
        public static readonly TraceCategory ConnectionLeasing = new TraceCategory("ConnectionLeasing");
        public static readonly TraceCategory Misc = new TraceCategory("Misc");
        public static readonly TraceCategory Raw = new TraceCategory("Raw");
        public static readonly TraceCategory Sync = new TraceCategory("Sync");
        public static readonly TraceCategory Launch = new TraceCategory("Launch");
        public static readonly TraceCategory Web = new TraceCategory("Web");
        public static readonly TraceCategory AML = new TraceCategory("AML");
        public static readonly TraceCategory CustomPortal = new TraceCategory("CustomPortal");

        /// <summary>
        /// The most verbose kind written; an unset or unknown DAZZLE_TRACE_LEVEL gives Trace.
        /// </summary>
        internal static readonly TraceKind Level = Enum.TryParse(Environment.GetEnvironmentVariable("DAZZLE_TRACE_LEVEL"), true, out TraceKind level) ? level : TraceKind.Trace;

        private static readonly string LogFilePath = Environment.GetEnvironmentVariable("DAZZLE_LOG_FILE") is string path && path.Length > 0
            ? path
            : Path.Combine(Path.GetTempPath(), "Dazzle.DeliveryServicesClient.log");

        private static readonly object WriteLock = new object();

        /// <summary>
        /// Appends one line; lines from different threads never interleave.
        /// </summary>
        internal static void Write(string category, string kind, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}{5}",
                DateTime.Now, Environment.CurrentManagedThreadId, category, kind, message, Environment.NewLine);
            lock (WriteLock)
            {
                File.AppendAllText(LogFilePath, line);
            }
        }
    }
}
