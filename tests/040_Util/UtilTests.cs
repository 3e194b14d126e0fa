/*
 * Exercises the general utilities: the command-line parser and its response files, the static
 * interface registry, completion and progress of asynchronous results, the command queue's
 * replacement of waiting commands, and the cloning of parameter dictionaries. Several tests hand
 * work to pool threads and meet it again through wait handles or polling. The registry is
 * process-wide, so its test leaves it empty again.
 */
using System;
using System.IO;
using System.Threading;
using WELTETIX.Misc.Util;
using Xunit;

namespace Tests.Util
{
    public class CommandLineParserTests
    {
        [Fact]
        public void ReadsTheOptionsOfTheThreePrograms()
        {
            // TVCenter: program path, then -tv; TranscodeServer3: /SettingsDir="..."; WebUpdater: -f=file -s
            var p = new CommandLineParser(new[] { "/opt/tvc/TVCenter.exe", "-TV", "/SettingsDir=\"/tmp/a b\"", "-f=up.xml", "-s", "movie.tvpi" });
            // Option names come out in lower case, in the order given and without their - or /
            // prefix; neither the program path nor the bare file name appears.
            Assert.Equal(new[] { "tv", "settingsdir", "f", "s" }, p.GetOptionNames());
            // Lookup ignores case, and the quotes around the value are removed while the space
            // inside is kept.
            Assert.Equal("/tmp/a b", p.GetOptionValue("SettingsDir"));
            Assert.Equal(new[] { "up.xml" }, p.GetOptionValues("f"));
            // An option without =value has a single empty value.
            Assert.Equal(new[] { "" }, p.GetOptionValues("s"));
            // An option that was not given yields null.
            Assert.Null(p.GetOptionValue("url"));
        }

        [Fact]
        public void ExpandsResponseFiles()
        {
            string rsp = Path.GetTempFileName();
            // The options are spread over two lines and separated by spaces.
            File.WriteAllText(rsp, "-url=\"http://127.0.0.1:8080/u.xml\"\n-language=de -c");
            var p = new CommandLineParser(new[] { "@" + rsp, "-s" });
            // The @file argument stays unexpanded until ExpandResponseFiles is called.
            Assert.Equal(new[] { "s" }, p.GetOptionNames());
            p.ExpandResponseFiles();
            File.Delete(rsp);
            // The file's options take the place of the @ argument, so they come before -s.
            Assert.Equal(new[] { "url", "language", "c", "s" }, p.GetOptionNames());
            Assert.Equal("http://127.0.0.1:8080/u.xml", p.GetOptionValue("url"));
        }
    }

    public class PublicInterfaceTests
    {
        public interface IThing { }
        private class Thing : IThing { }

        [Fact]
        public void RegisterGetUnregister()
        {
            Assert.Null(PublicInterface.Get<IThing>());
            var t = new Thing();
            PublicInterface.Register<IThing>(t);
            Assert.Same(t, PublicInterface.Get<IThing>());
            // Unregistering restores the empty state, which any later test in the process would
            // otherwise see.
            PublicInterface.Unregister<IThing>();
            Assert.Null(PublicInterface.Get<IThing>());
        }
    }

    public class AsyncResultTests
    {
        [Fact]
        public void CompletesWithResultOrRethrows()
        {
            IAsyncResult seen = null;
            var called = new ManualResetEvent(false);
            // The callback receives the result object itself, and the second argument comes back
            // as AsyncState.
            var ar = new AsyncResult<int>(r => { seen = r; called.Set(); }, "state");
            ThreadPool.QueueUserWorkItem(_ => ar.SetAsCompleted(42, false));
            // EndInvoke blocks until the pool thread completes the result, then returns its value.
            Assert.Equal(42, ar.EndInvoke());
            // The callback may still be running when EndInvoke returns, hence the wait.
            Assert.True(called.WaitOne(5000));
            Assert.Same(ar, seen);
            Assert.Equal("state", ar.AsyncState);
            // A result completes only once; a second completion throws.
            Assert.Throws<InvalidOperationException>(() => ar.SetAsCompleted(1, false));

            var failed = new AsyncResult<bool>(null, null);
            // Completing with an exception stores it, and true marks the completion as
            // synchronous.
            failed.SetAsCompleted(new IOException("disk"), true);
            Assert.True(failed.CompletedSynchronously);
            // EndInvoke rethrows the stored exception with its own type.
            Assert.Throws<IOException>(() => failed.EndInvoke());
        }

        [Fact]
        public void ReportsProgressAndStopsOnRequest()
        {
            double last = -1;
            // The third delegate receives each progress report; here it keeps the last fraction.
            var ar = new ProgressiveAsyncResult<bool>(null, null, (s, p, d) => last = p);
            IProgressiveAsyncResult handle = ar;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                int i = 0;
                // Reports i/100, capped at 0.5, until a stop is requested, then completes with
                // false.
                while (!ar.IsStopRequired) { ar.ProgressCallback(ar, Math.Min(++i, 50) / 100.0, null); Thread.Sleep(1); }
                ar.SetAsCompleted(false, false);
            });
            while (last < 0.1) Thread.Sleep(1);
            // Stop is called through the interface, and the worker sees it through IsStopRequired.
            handle.Stop();
            Assert.False(ar.EndInvoke());
            Assert.InRange(last, 0.1, 0.5);
        }
    }

    public class CommandQueueTests
    {
        /// <summary>
        /// A test command: Execute runs Body, and Filter returns OnSame against any other Cmd and
        /// None against anything else.
        /// </summary>
        private class Cmd : ICmd
        {
            public Func<object> Body; public CommandQueue.Filter OnSame = CommandQueue.Filter.None;
            public object Execute() { return Body(); }
            public void Stop() { }
            public CommandQueue.Filter Filter(ICmd other) { return other is Cmd ? OnSame : CommandQueue.Filter.None; }
        }

        [Fact]
        public void RunsInOrderAndReplacesWaitingCommands()
        {
            var gate = new ManualResetEvent(false);
            var started = new ManualResetEvent(false);
            var queue = new CommandQueue();
            object owner = null, result = null;
            // The first command signals that it runs, then blocks on the gate and keeps the queue
            // busy; its completion delegate receives the owner and the result.
            var first = queue.AddCommand(new Cmd { Body = () => { started.Set(); gate.WaitOne(); return 1; } }, this, (o, r) => { owner = o; result = r; });
            started.WaitOne();
            var second = queue.AddCommand(new Cmd { Body = () => 2 }, this, null);
            // The third command's Filter returns Replace against the waiting second one, so the
            // second is dropped, while the running first is left alone and still returns 1.
            var third = queue.AddCommand(new Cmd { Body = () => 3, OnSame = CommandQueue.Filter.Replace }, this, null);
            Assert.True(second.AsyncWaitHandle.WaitOne(1000)); // dropped while the first one runs
            // A dropped command completes without a result; for a command that ran, AsyncState
            // carries the value it returned.
            Assert.Null(second.AsyncState);
            gate.Set();
            Assert.True(third.AsyncWaitHandle.WaitOne(1000));
            Assert.Equal(3, third.AsyncState);
            Assert.Equal(1, first.AsyncState);
            Assert.Same(this, owner);
            Assert.Equal(1, result);
            queue.Dispose();
        }
    }

    public class ParamDictionaryTests
    {
        [Serializable]
        private class Params : ParamDictionaryBase
        {
            /// <summary>
            /// Only Title is declared, yet values under other names, such as Rates, can still be
            /// added.
            /// </summary>
            public override ParameterInfo[] GetParameterInfos() { return new[] { new ParameterInfo("Title", typeof(string)) }; }
        }

        [Fact]
        public void CloneIsOfTheSameTypeWithItsOwnValues()
        {
            var p = new Params();
            p.Add("Title", "news");
            p.Add("Rates", 25.0, 29.97);
            // Clone keeps the runtime type and gives the copy its own values, so changing Title in
            // the copy leaves the original unchanged.
            var c = (IParamDictionary)((ICloneable)p).Clone();
            Assert.IsType<Params>(c);
            c["Title"] = "film";
            Assert.Equal("news", p["Title"]);
            // Several values under one name are kept as an object array.
            Assert.Equal(new object[] { 25.0, 29.97 }, (object[])c["Rates"]);
            Assert.True(c.IsParameterDefined("Rates"));
            // An unknown name gives null.
            Assert.Null(c["Missing"]);
        }
    }
}
