/*
 * Holds the trace module shared by this assembly's code.
 */
using WELTETIX.QUASL;

public class This
{
    public static readonly PTraceModule Module = new PTraceModule("#WPFCoreMedia");
}
