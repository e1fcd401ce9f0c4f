namespace Dazzle.Logger
{
    /// <summary>
    /// Kinds of trace output, from the least to the most verbose. A kind is written when it is at
    /// or below the level set by DAZZLE_TRACE_LEVEL.
    /// </summary>
    public enum TraceKind
    {
        Error,
        Warning,
        Info,
        Interprocess,
        Trace,
        Verbose,
    }
}
