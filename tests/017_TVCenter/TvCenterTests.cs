/*
 * Tests two parts of TVCenter that need no WPF. EpgHelper.GetNearEpg finds the running guide entry
 * and the one after it for a device channel. RecordingPathResolver builds a recording's file path
 * from the settings' folders, the task name and the channel type. The EPG test registers a
 * proxy-built IEpgManager with PublicInterface so the helper reads a hand-made guide. It
 * unregisters the manager in finally so no other test finds it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using TvApp;
using WELTETIX.Misc.Util;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Epg;
using WELTETIX.TV.Record;
using WELTETIX.TV.Tasks;
using Xunit;

namespace Tests.TvCenter
{
    // The parts of TVCenter that run without WPF: the recording file names App registers and the EPG lookup of the views.
    public class TvCenterTests
    {
        // An interface answered by a function of the member's name and arguments.
        class Fake<T> : RealProxy
        {
            /// <summary>
            /// Called for each member call on the proxy with the member's name and arguments;
            /// whatever it returns becomes the call's return value.
            /// </summary>
            readonly Func<string, object[], object> m_Answer;
            Fake(Func<string, object[], object> answer) : base(typeof(T)) { m_Answer = answer; }
            public static T Make(Func<string, object[], object> answer) { return (T)new Fake<T>(answer).GetTransparentProxy(); }
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // The reply carries the call's own argument array back with the result.
                return new ReturnMessage(m_Answer(call.MethodName, call.Args), call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
        }

        static IEpgEntry Entry(DateTime start, DateTime end)
        {
            // Property reads arrive as calls named get_StartTime and get_EndTime; any other member
            // answers null.
            return Fake<IEpgEntry>.Make((m, a) => m == "get_StartTime" ? start : m == "get_EndTime" ? (object)end : null);
        }

        [Fact]
        public void NearEpgIsTheRunningEntryAndTheOneStartingWhenItEnds()
        {
            var t = new DateTime(2026, 12, 10, 20, 0, 0, DateTimeKind.Utc);
            var guide = new List<IEpgEntry> { Entry(t, t.AddHours(1)), Entry(t.AddHours(1), t.AddHours(2)) };
            PublicInterface.Register(Fake<IEpgManager>.Make((m, a) =>
            {
                // The fake treats the first argument as the list to fill and the second as the
                // device channel id; any id but 7 gets an empty list.
                if ((int)a[1] == 7) foreach (var e in guide) ((IList<IEpgEntry>)a[0]).Add(e); // device channel 7 has the guide
                return null;
            }));
            try
            {
                IEpgEntry current, next;
                // At 20:30 the first entry (20:00 to 21:00) is running and the second starts at
                // its end, so both come back and the call returns true.
                Assert.True(EpgHelper.GetNearEpg(7, t.AddMinutes(30), out current, out next));
                Assert.Same(guide[0], current);
                Assert.Same(guide[1], next);
                Assert.False(EpgHelper.GetNearEpg(7, t.AddMinutes(-5), out current, out next)); // nothing running yet
                Assert.Null(current);
                guide.RemoveAt(1);
                // With only the running entry left, current is still set but the call returns
                // false because no entry follows it.
                Assert.False(EpgHelper.GetNearEpg(7, t.AddMinutes(30), out current, out next)); // running, nothing after it
                Assert.Same(guide[0], current);
                // Channel 8 gets no entries from the fake manager, so nothing near is found.
                Assert.False(EpgHelper.GetNearEpg(8, t.AddMinutes(30), out current, out next));
            }
            finally { PublicInterface.Unregister<IEpgManager>(); }
        }

        [Fact]
        public void RecordingFileGoesToTheVideoOrAudioFolderUnderTheTaskName()
        {
            string video = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tvc-video-" + Guid.NewGuid().ToString("N"))).FullName;
            string audio = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tvc-audio-" + Guid.NewGuid().ToString("N"))).FullName;
            var bag = new SettingsBag();
            bag.Initialize(new InitData { Settings = new MemorySettings() });
            bag.VideoRecordingFolderPath = video;
            bag.AudioRecordingFolderPath = audio;
            var resolver = new RecordingPathResolver(bag);

            // The colon and slash in the name become underscores, so a TV channel gives News_
            // 10_11.mpeg in the video folder.
            var task = new RecordingTask(null) { DisplayName = "News: 10/11" };
            task.Settings.Source = new Channel { DisplayName = "ARD", ChannelType = ChannelType.Tv };
            Assert.Equal(Path.Combine(video, "News_ 10_11.mpeg"), resolver.GetResolvedPath(task));

            task.Settings.Source = new Channel { DisplayName = "Radio 1", ChannelType = ChannelType.Radio };
            // With ExecutionCountAsPostfix set, the count 3 is appended after a space, and a radio
            // channel sends the file to the audio folder.
            task.Flags |= TaskFlags.ExecutionCountAsPostfix;
            task.ExecutionCount = 3;
            Assert.Equal(Path.Combine(audio, "News_ 10_11 3.mpeg"), resolver.GetResolvedPath(task));

            task.DisplayName = null; // no name of its own: the channel's
            Assert.Equal(Path.Combine(audio, "Radio 1 3.mpeg"), resolver.GetResolvedPath(task));
            Directory.Delete(video); Directory.Delete(audio);
        }
    }
}
