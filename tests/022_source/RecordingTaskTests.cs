/*
 * Runs recordings on the default profile's tuner in four ways: a Recorder driven directly,
 * conflict checks when tasks are added, a timed recording carried from start to done, and an
 * instant recording stopped by hand. All tests share the process-wide TaskManager, which only the
 * first test instance creates. They also share one static path resolver, whose folder each
 * instance points at its own temporary directory. Channels are added to the profile's channel
 * manager as scanned on Source. WaitFor polls for a state or a file for up to about fifteen
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Tests.Assistant;
using Tests.Configuration;
using WELTETIX.Misc.Util;
using WELTETIX.TV;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Record;
using WELTETIX.TV.Tasks;
using Xunit;
using IConfiguration = WELTETIX.TV.Configuration.IConfiguration;

namespace Tests.Record
{
    // Recording tasks run by the program's global task manager on the tuner stand-in's one recorder.
    [Collection("Tuner")]
    public class RecordingTaskTests : IDisposable
    {
        /// <summary>
        /// Names each recording after the task's DisplayName inside Folder. The tests expect the
        /// recorder to swap the .mpeg extension for its format's own.
        /// </summary>
        class Resolver : IRecordingPathResolver
        {
            public string Folder;
            public string GetResolvedPath(IRecordingTask task) { return Path.Combine(Folder, task.DisplayName + ".mpeg"); }
        }

        /// <summary>
        /// One instance for all tests; every constructor registers it again with Folder set to that
        /// test's directory.
        /// </summary>
        static readonly Resolver s_Resolver = new Resolver();
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "tvc-rec-" + Guid.NewGuid().ToString("N"));
        readonly IConfiguration m_Profile;
        readonly ITaskManager m_Tasks;

        // As App.SetupComponents: devices, licensing, the recording path resolver, then TaskManager.CreateGlobal on the profile.
        public RecordingTaskTests()
        {
            Directory.CreateDirectory(m_Dir);
            Environment.SetEnvironmentVariable("TVCENTER_TASKSDIR", Config.Init.AppSettingsFolder); // the scheduled job beside TaskManager.xml
            s_Resolver.Folder = m_Dir;
            DeviceManagerTests.Synced();
            WELTETIX.TV.Licensing.LicensingManager.Global.Initialize(null);
            PublicInterface.Register<IRecordingPathResolver>(s_Resolver);
            m_Profile = Config.Default();
            // The global task manager outlives test instances, so only the first instance creates
            // and initializes it and later ones reuse it.
            if (TaskManager.Global == null)
            {
                TaskManager.CreateGlobal(m_Profile);
                TaskManager.Global.SchedulerExecutorObject = "TVCenter.exe";
                TaskManager.Global.SchedulerExecutorArgs = new object[] { "-tasks" };
                ((IInitializable)TaskManager.Global).Initialize(Config.Init);
            }
            m_Tasks = TaskManager.Global;
        }

        public void Dispose() { try { Directory.Delete(m_Dir, true); } catch (IOException) { } }

        IChannel Channel(string name, int serviceId)
        {
            var cm = (ChannelManager)m_Profile.ChannelManager;
            return cm.ChannelGet(cm.DeviceChannelAdd(ChannelMapperTests.Scanned(name, serviceId, ChannelMapperTests.Source)), typeof(Channel));
        }

        /// <summary>
        /// Clears both offsets, sets the real start and duration directly, and adds
        /// IgnoreSetStartTime to the flags. It returns the same task so the call can feed Add.
        /// </summary>
        static T Task<T>(T task, IChannel source, string name, DateTime start, TimeSpan duration) where T : RecordingTask
        {
            task.DisplayName = name;
            task.StartOffset = task.EndOffset = TimeSpan.Zero;
            task.RealStartTime = start;
            task.RealDuration = duration;
            task.Flags |= TaskFlags.IgnoreSetStartTime;
            task.Settings.Source = source;
            return task;
        }

        /// <summary>
        /// Polls every 50 ms, at most 300 times (about 15 seconds). It returns quietly on timeout,
        /// leaving the assertions after it to report the failure.
        /// </summary>
        static void WaitFor(Func<bool> done) { for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(50); }

        bool CanRecord(IChannelBase source) { var r = new Recorder(m_Profile); r.Settings.Source = source; return r.CanRecord; }

        // Is a recorder for the channel free (not taken by a recording)?
        bool Free(IChannel channel)
        {
            // Maps the channel to its device channels and asks the PVR manager for a recorder on
            // one of them; a non-null answer counts as free.
            return RecorderHelper.AllocPvrRecorder(m_Profile.PvrManager, m_Profile.ChannelMapper.Channel2DeviceChannels(channel),
                RecorderAllocFlags.ForInitialization | RecorderAllocFlags.NoAcquire) != null;
        }

        /// <summary>
        /// A missing file counts as length 0, so polling can begin before the recorder has created
        /// the file.
        /// </summary>
        long FileLength(string name) { var f = new FileInfo(Path.Combine(m_Dir, name)); return f.Exists ? f.Length : 0; }

        // The format follows the channel (DVB: TS; analog: MPEG with the encoder mode the unlicensed codec allows; radio: MPEG
        // audio), and a file already there is kept: the next recording gets a numbered name.
        [Theory]
        [InlineData(Interop.TaldeVel._TunerType.tunerDvbT, 474000, 2, "ZDF.ts", "ZDF_1.ts")]
        [InlineData(Interop.TaldeVel._TunerType.tunerAnalogTv, 175250, 0, "ZDF.mpg", "ZDF_1.mpg")]
        [InlineData(Interop.TaldeVel._TunerType.tunerDvbT, 474000, 3, "ZDF.mpa", "ZDF_1.mpa")]
        public void TheRecorderPicksTheFormatByChannelAndAFreshFileName(Interop.TaldeVel._TunerType tuner, int frequency, int serviceId, string first, string second)
        {
            var channel = ChannelMapperTests.Scanned("ZDF", serviceId, ChannelMapperTests.Source);
            channel.TunerType = tuner;
            channel.Frequency = frequency;
            if (frequency == 175250) channel.Device += ".1";   // the analog tuner's source
            if (serviceId == 3) channel.ServiceType = WELTETIX.Misc.Media.ServiceType.DigitalRadio;
            var recorder = new Recorder(m_Profile);
            recorder.Settings.Source = channel;
            // The .mpeg destination is only a base: the expected names show the extension replaced
            // by the format's own.
            recorder.Settings.Destination = Path.Combine(m_Dir, "ZDF.mpeg");
            foreach (string file in new[] { first, second })
            {
                // Prepare must leave the recorder paused before Run. Each pass ends with Stop and
                // then Unprepare, so the second pass starts from an unprepared recorder.
                recorder.Prepare();
                Assert.Equal(WELTETIX.Misc.Media.WorkState.Pause, recorder.WorkState);
                recorder.Run();
                WaitFor(() => FileLength(file) > 0);
                recorder.Stop();
                recorder.Unprepare();
                Assert.True(FileLength(file) > 0, file);
            }
        }

        [Fact]
        public void AddReportsATaskNeedingMoreRecordersThanAreFree()
        {
            DateTime start = DateTime.Now.AddDays(3);
            // Film and Sport overlap by an hour on two channels of one tuner, so adding Sport must
            // name Film as its only conflict.
            IEditInfo film = m_Tasks.Add(Task(new RecordingTask(m_Profile), Channel("ZDF", 2), "Film", start, TimeSpan.FromHours(2)), EditOptions.None);
            Assert.Equal(EditResult.NoConflicts, film.Result);
            var sport = Task(new RecordingTask(m_Profile), Channel("Das Erste", 1), "Sport", start.AddHours(1), TimeSpan.FromHours(2));
            IEditInfo clash = m_Tasks.Add(sport, EditOptions.None);
            m_Tasks.Remove(film.TaskId);
            Assert.Equal(EditResult.Conflicting, clash.Result);
            Assert.Equal("Film", Assert.Single(clash.Conflicts).DisplayName);
            IEditInfo later = m_Tasks.Add(sport, EditOptions.None);
            m_Tasks.Remove(later.TaskId);
            Assert.Equal(EditResult.NoConflicts, later.Result);
            Assert.True(CanRecord(sport.Settings.Source as IChannel));
            Assert.False(CanRecord(ChannelMapperTests.Scanned("ZDF", 2, "Other Tuner")));
        }

        [Fact]
        public void TheTimerPreparesRunsAndFinishesARecordingIntoATsFile()
        {
            var states = new List<TaskState>();
            // Only the News task's states are kept. The lock guards the list because the handler
            // may be called from a thread other than the test's.
            EventHandlerT<ITask> seen = t => { if (t.DisplayName == "News") lock (states) states.Add(t.State); };
            m_Tasks.TaskStateChanged += seen;
            IChannel zdf = Channel("ZDF", 2);
            long id = m_Tasks.Add(Task(new RecordingTask(m_Profile), zdf, "News", DateTime.Now.AddSeconds(1), TimeSpan.FromSeconds(2)), EditOptions.None).TaskId;
            // The test also waits until the recorder is free again, not just for Done, before it
            // reads the file and checks the recorder.
            WaitFor(() => m_Tasks.GetTask(id).State == TaskState.Done && Free(zdf));
            m_Tasks.TaskStateChanged -= seen;
            ITask done = m_Tasks.GetTask(id);
            m_Tasks.Remove(id);
            Assert.Equal(new[] { TaskState.Prepared, TaskState.Running, TaskState.Done }, states.ToArray());
            Assert.Equal(TaskResult.Ok, done.Result);
            // The resolver gives News.mpeg, but for a DVB-T channel the file is written as
            // News.ts.
            var video = Assert.IsType<WELTETIX.BaseMedia.VideoItem>(WELTETIX.BaseMedia.MediaDetect.CreateMediaItemFromFile(Path.Combine(m_Dir, "News.ts")));
            Assert.True(video.vWidth > 0 && video.vDuration > 0);   // a picture and a length, as the gallery plays and converts it
            Assert.True(Free(zdf)); // the recorder is given back
        }

        [Fact]
        public void AnInstantRecordingRunsUntilItIsStopped()
        {
            IChannel zdf = Channel("ZDF", 2);
            // A two-hour duration is set, but the test stops the task long before it ends.
            var instant = Task(new InstantRecordingTask(m_Profile), zdf, "Instant", DateTime.Now, TimeSpan.FromHours(2));
            long id = m_Tasks.Add(instant, EditOptions.None).TaskId;
            WaitFor(() => m_Tasks.GetTask(id).State == TaskState.Running && FileLength("Instant.ts") > 0);
            Assert.Equal(TaskState.Running, m_Tasks.GetTask(id).State);
            Assert.False(Free(zdf)); // the recording holds the tuner's one recorder
            m_Tasks.Stop(id);
            WaitFor(() => m_Tasks.GetTask(id).State == TaskState.Done && Free(zdf));
            var done = (IRecordingTask)m_Tasks.GetTask(id);
            m_Tasks.Remove(id);
            Assert.Equal(TaskState.Done, done.State);
            Assert.Equal(TaskResult.Ok, done.Result);
            // The end time lies within a minute of now, far short of the two hours set, so it was
            // Stop that ended the recording.
            Assert.True(done.RealEndTime < DateTime.Now.AddMinutes(1));
            Assert.True(FileLength("Instant.ts") > 0);
            Assert.True(Free(zdf));
        }
    }
}
