/*
 * Captures Trace output in a string while PTrace.Level is Warning and checks which of two lines
 * reaches it. The old level and the listener are restored in finally because both are
 * process-wide.
 */
using System.Diagnostics;
using System.IO;
using WELTETIX.QUASL;
using Xunit;

namespace Tests.QUASL
{
    public class PTraceTests
    {
        [Fact]
        public void WritesAtTheConfiguredLevelAndDropsBelowIt()
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            TraceLevel old = PTrace.Level;
            try
            {
                PTrace.Level = TraceLevel.Warning;
                PTrace.DW("warning line");
                PTrace.D2("verbose line");
                // Flush pushes anything the listener still holds into the writer before the text
                // is read.
                Trace.Flush();
            }
            finally
            {
                PTrace.Level = old;
                Trace.Listeners.Remove(listener);
            }
            string text = writer.ToString();
            Assert.Contains("warning line", text);
            Assert.DoesNotContain("verbose line", text);
        }
    }
}
