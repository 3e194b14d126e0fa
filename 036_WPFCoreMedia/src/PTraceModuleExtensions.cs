using WELTETIX.QUASL;

namespace WELTETIX.WPFCoreMedia
{
    /// <summary>
    /// Lets module code trace through PTrace.D1 by extension syntax.
    /// </summary>
    public static class PTraceModuleExtensions
    {
        /// <summary>Level-1 trace of a module (This.Module.D1), as PTrace.D1(module, ...).</summary>
        public static void D1(this PTraceModule module, string format, params object[] args)
        {
            PTrace.D1(module, format, args);
        }
    }
}
