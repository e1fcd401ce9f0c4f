using System;

namespace Dazzle.Logger
{
    /// <summary>
    /// Counts the errors noted during a call on the current thread and reports them when the call
    /// completes.
    /// </summary>
    public static class ProblemReporter
    {
        [ThreadStatic]
        private static int _errorCount;

        public static void NoteError()
        {
            _errorCount++;
        }

        /// <summary>
        /// Writes how many errors were noted since the last completed call, if any, and starts
        /// counting again.
        /// </summary>
        public static void CallComplete()
        {
            if (_errorCount > 0)
            {
                Tracer.Misc.Warning("Call completed with {0} error(s)", _errorCount);
                _errorCount = 0;
            }
        }
    }
}
