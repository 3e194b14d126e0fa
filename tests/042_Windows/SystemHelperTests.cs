/*
 * Sends a message over a named channel to a listener registered on the shared SystemHelper.Global
 * instance, then checks what the MessageReceived handler recorded. Sends to a name without a
 * listener, or after unregistering, return false.
 */
using System.Collections.Generic;
using WELTETIX.Misc.Windows;
using Xunit;

namespace Tests.Windows
{
    public class SystemHelperTests
    {
        [Fact]
        public void DeliversAMessageFromASenderToARegisteredListener()
        {
            var received = new List<object[]>();
            SystemHelper.MessageReceivedEventHandler handler = (c, m, d) => received.Add(new object[] { c, m, d });
            SystemHelper.Global.MessageReceived += handler;
            SystemHelper.Global.RegisterListener("tests.channel");
            // Global is shared by the whole process, so the finally block removes the listener and
            // the handler even when an assert fails.
            try
            {
                Assert.True(SystemHelper.SendMessage("tests.channel", "CommandLineArgs", new[] { "-server" }));
                Assert.False(SystemHelper.SendMessage("tests.nobody", "Lost", null));
            }
            finally
            {
                SystemHelper.Global.UnregisterListener("tests.channel");
                SystemHelper.Global.MessageReceived -= handler;
            }
            // The asserts follow without any wait, so the test relies on delivery being finished
            // once SendMessage has returned.
            Assert.Single(received);
            Assert.Equal("tests.channel", received[0][0]);
            Assert.Equal("CommandLineArgs", received[0][1]);
            Assert.Equal(new[] { "-server" }, (string[])received[0][2]);
            Assert.False(SystemHelper.SendMessage("tests.channel", "AfterUnregister", null));
        }
    }
}
