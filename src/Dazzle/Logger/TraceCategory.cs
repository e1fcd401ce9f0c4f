using System;
using System.Diagnostics;

namespace Dazzle.Logger
{
    /// <summary>
    /// One named trace category. Messages are composite format strings; one given without
    /// arguments is written as it is, braces included.
    /// </summary>
    public class TraceCategory
    {
        private readonly string _name;

        internal TraceCategory(string name)
        {
            _name = name;
        }

        public bool IsEnabled(TraceKind kind)
        {
            return kind <= Tracer.Level;
        }

        public void Trace(string format, params object[] args)
        {
            Write(TraceKind.Trace, format, args);
        }

        public void Warning(string format, params object[] args)
        {
            Write(TraceKind.Warning, format, args);
        }

        public void Error(string format, params object[] args)
        {
            Write(TraceKind.Error, format, args);
        }

        /// <summary>
        /// Writes the message followed by the exception, stack trace included.
        /// </summary>
        public void Error(Exception exception, string format, params object[] args)
        {
            if (IsEnabled(TraceKind.Error))
            {
                Tracer.Write(_name, TraceKind.Error.ToString(), Format(format, args) + Environment.NewLine + exception);
            }
        }

        /// <summary>
        /// A call to another service returned an error; written as an error.
        /// </summary>
        public void CallCompletedWithError(string format, params object[] args)
        {
            if (IsEnabled(TraceKind.Error))
            {
                Tracer.Write(_name, "CallCompletedWithError", Format(format, args));
            }
        }

        /// <summary>
        /// User activity is always written, whatever the trace level.
        /// </summary>
        public void AOLogUserActivityError(string message)
        {
            Tracer.Write(_name, "UserActivityError", message);
        }

        public void AOLogUserActivityInfo(string message)
        {
            Tracer.Write(_name, "UserActivityInfo", message);
        }

        /// <summary>
        /// Writes an enter line now and an exit line with the elapsed time when the result is
        /// disposed, both of kind Trace.
        /// </summary>
        public IDisposable Block(string format, params object[] args)
        {
            return Block(TraceKind.Trace, format, args);
        }

        public IDisposable Block(TraceKind kind, string format, params object[] args)
        {
            return new TraceBlock(this, kind, Format(format, args));
        }

        private void Write(TraceKind kind, string format, object[] args)
        {
            if (IsEnabled(kind))
            {
                Tracer.Write(_name, kind.ToString(), Format(format, args));
            }
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        private sealed class TraceBlock : IDisposable
        {
            private readonly TraceCategory _category;
            private readonly TraceKind _kind;
            private readonly string _message;
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public TraceBlock(TraceCategory category, TraceKind kind, string message)
            {
                _category = category;
                _kind = kind;
                _message = message;
                if (category.IsEnabled(kind))
                {
                    Tracer.Write(category._name, kind.ToString(), "Enter " + message);
                }
            }

            public void Dispose()
            {
                if (_category.IsEnabled(_kind))
                {
                    Tracer.Write(_category._name, _kind.ToString(), string.Format("Exit {0} ({1} ms)", _message, _stopwatch.ElapsedMilliseconds));
                }
            }
        }
    }
}
