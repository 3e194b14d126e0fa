/*
 * Tests the transcoding engine in two ways: in-process through Transcoder, and through
 * TranscodeServerProxy with a separate server process whose PID the tests watch. Jobs builds a PSP
 * conversion job from a freshly generated clip, polls a transcoder's finished list and checks the
 * output file. Each test adds jobs, waits for them and asserts results, files and statistics. It
 * then deletes its own temporary directory. When a test waits for one job and then another, it
 * first removes the earlier one from the finished list, because WaitFinished returns as soon as
 * enough finished jobs exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using WELTETIX.BaseMedia;
using WELTETIX.Mobile;
using WELTETIX.Transcode;
using Tests.MediaInfoNET;
using Tests.TranscodeChecker3;
using Xunit;

namespace Tests.Transcoder
{
    public static class Jobs
    {
        // A job converting a 16:9 H.264 clip for the PSP (its MPEG-4 4:3 profile).
        public static ITranscodeJob PspJob(string dir, out CompressionProfile profile)
        {
            // Takes the first profile of the PSP group's MPEG4OLDFW set, and indexing throws if
            // there is none. The profile goes back through out so callers can query statistics by
            // its ID.
            profile = ProfileStore.Manager.GetCompressionProfiles(DeviceGroupIDs.SonyPSP + ".VIDEO.MPEG4OLDFW")[0];
            ITranscodeJob job = TranscodeJobFactory.CreateJob();
            job.DisplayText = "Convert clip";
            job.RememberJob = true;
            // Clips.Video writes clip.mp4 into dir on every call, so each job built here
            // regenerates the same source; the destination is under dir/out.
            job.Parameters.Add(TranscodeJobParams.SourcePath, Clips.Video(dir));
            job.Parameters.Add(TranscodeJobParams.DestinationPath, Path.Combine(dir, "out", "clip.mp4"));
            job.Parameters.Add(TranscodeJobParams.MediaType, MediaTypes.Video);
            job.Parameters.Add(TranscodeJobParams.CompressionProfile, profile);
            job.Parameters.Add(TranscodeJobParams.Title, "Clip");
            return job;
        }

        /// <summary>
        /// Waits for at least one finished job and returns the first entry of the finished list.
        /// </summary>
        public static ITranscodeJob WaitFinished(ITranscoder t) { return WaitFinished(t, 1)[0]; }

        public static ITranscodeJob[] WaitFinished(ITranscoder t, int count)
        {
            // Polls up to 600 times and sleeps 100 ms after each miss, about 60 seconds in all,
            // before giving up.
            for (int i = 0; i < 600; i++, Thread.Sleep(100))
            {
                // Returns the whole list once it holds count or more jobs, so finished jobs left
                // from earlier waits count too.
                ITranscodeJob[] done = t.GetFinishedJobs(Guid.Empty, true, true);
                if (done.Length >= count) return done;
            }
            throw new TimeoutException("no finished job");
        }

        // The converted file is what the PSP plays natively.
        public static void AssertPspFile(string path)
        {
            var item = (VideoItem)MediaDetect.CreateMediaItemFromFile(path);
            // The 320x180 (16:9) source must come out at 320x240, so the picture is fitted into a
            // 4:3 frame rather than kept at its source size.
            Assert.Equal(320, item.vWidth);
            Assert.Equal(240, item.vHeight);
            // Single requires exactly one checker for the PSP group, and the file must pass that
            // device's support check, not just match the size.
            Assert.True(TranscodeCheckerHelper.GetDeviceTranscodeChecker().Single(c => c.GroupID == DeviceGroupIDs.SonyPSP).IsSupported(item));
        }
    }

    public class TranscoderTests
    {
        [Fact]
        public void RunsAQueuedJobAndKeepsStatistics()
        {
            // A fresh directory per run holds the source, the outputs and the transcoder's data;
            // it is deleted only if every assertion before it passed.
            string dir = Path.Combine(Path.GetTempPath(), "tr" + Guid.NewGuid().ToString("N"));
            CompressionProfile profile;
            ITranscodeJob job = Jobs.PspJob(dir, out profile);
            int changes = 0;
            // The transcoder is given dir as its location, and that is where its statistics file
            // is expected after disposal.
            using (var transcoder = new WELTETIX.Transcode.Transcoder(dir))
            {
                // Counts every change to the finished list; one finished job must have raised
                // exactly one by the time WaitFinished returns.
                transcoder.FinishedJobsChanged += delegate { changes++; };
                transcoder.AddJob(job, TranscodeJobAddMode.Append);
                ITranscodeJob done = Jobs.WaitFinished(transcoder);
                Assert.Equal(job.ID, done.ID);
                Assert.Equal(ErrorCode.OK, done.Result);
                Assert.Equal(1, changes);
                Jobs.AssertPspFile(Path.Combine(dir, "out", "clip.mp4"));

                // the same destination again: the job writes beside the first file
                transcoder.RemoveFinishedJobs(new[] { job.ID });
                // Without the removal above, WaitFinished would return the first job at once. With
                // the same destination path, the new output must be named clip1.mp4.
                transcoder.AddJob(Jobs.PspJob(dir, out profile), TranscodeJobAddMode.Append);
                Assert.Equal(ErrorCode.OK, Jobs.WaitFinished(transcoder).Result);
                Jobs.AssertPspFile(Path.Combine(dir, "out", "clip1.mp4"));

                TimeSpan time;
                long size;
                // Statistics are looked up by the source path and profile ID of the finished runs
                // and must report a positive duration and size.
                Assert.True(transcoder.GetStatistics((string)job.Parameters[TranscodeJobParams.SourcePath], profile.ID, out time, out size));
                Assert.True(size > 0 && time > TimeSpan.Zero, size + " " + time);
            }
            Assert.True(File.Exists(Path.Combine(dir, "TranscoderStatistics.data")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CancelledAndUnreadableJobsLeaveNoFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tc" + Guid.NewGuid().ToString("N"));
            CompressionProfile profile;
            ITranscodeJob job = Jobs.PspJob(dir, out profile);
            // A 300-second MPEG-2 source keeps the job running long enough to observe progress and
            // cancel midway.
            job.Parameters[TranscodeJobParams.SourcePath] = Clips.Make(dir, "long.mpg", "-f lavfi -i testsrc=duration=300:size=64x48:rate=25 -f lavfi -i sine=duration=300 -c:v mpeg2video -c:a mp2");
            using (var transcoder = new WELTETIX.Transcode.Transcoder(dir))
            {
                transcoder.AddJob(job, TranscodeJobAddMode.Append);
                double progress = 0;
                TimeSpan elapsed, remaining;
                // Polls up to 300 times, 100 ms apart, until the active job reports nonzero
                // progress.
                for (int i = 0; i < 300 && progress == 0; i++, Thread.Sleep(100))
                    transcoder.GetActiveJobStatistics(out progress, out elapsed, out remaining);
                // Progress must have started but stayed below 0.9, so the cancel reaches a job
                // still in mid-run.
                Assert.InRange(progress, 1e-9, 0.9);
                transcoder.CancelActiveJob();
                Assert.Equal(ErrorCode.Canceled, Jobs.WaitFinished(transcoder).Result);
                Assert.False(File.Exists((string)job.Parameters[TranscodeJobParams.DestinationPath]));

                // Clears the cancelled job so the next wait sees only the failing one.
                transcoder.RemoveFinishedJobs(new[] { job.ID });
                ITranscodeJob noise = Jobs.PspJob(dir, out profile);
                // Overwrites the clip PspJob just generated, so this must come after PspJob;
                // otherwise the call would regenerate a valid source.
                File.WriteAllText((string)noise.Parameters[TranscodeJobParams.SourcePath], "not a clip");
                transcoder.AddJob(noise, TranscodeJobAddMode.Append);
                Assert.Equal(ErrorCode.Failed, Jobs.WaitFinished(transcoder).Result);
            }
            Directory.Delete(dir, true);
        }
    }
}

namespace Tests.Transcoder
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own channel name from the
    /// constructor, and Dispose runs after it.
    /// </summary>
    public class TranscodeServerTests : IDisposable
    {
        // TranscodeServer3 serves one IPC channel per user: each test (and the server it starts) uses one of its own, so
        // that test runs of several checkouts on one machine do not meet. The servers keep their settings with the
        // tests' profile registry (registered already, so they start quickly on a busy machine).
        public TranscodeServerTests() { Environment.SetEnvironmentVariable("TVCENTER_TRANSCODE_CHANNEL", "WELTETIX.Transcode.Test" + Guid.NewGuid().ToString("N")); }

        // Mono leaves the server's socket in the temp directory.
        public void Dispose() { File.Delete(Path.Combine(Path.GetTempPath(), TranscodeServerHelper.ChannelName)); }

        /// <summary>
        /// Parses the server's process ID from the file TranscodeServerEvent.FileName gives for
        /// that event name; int.Parse throws if the text is not a number.
        /// </summary>
        static int ServerPid() { return int.Parse(File.ReadAllText(TranscodeServerEvent.FileName("WELTETIX.TransportServer.Event"))); }

        // Gone, or ended and not yet reaped by this process (a zombie).
        static bool Exits(int pid, int ms)
        {
            // Checks ms/100 + 1 times, 100 ms apart: for 60000 that is 601 checks, roughly a
            // minute.
            for (int i = 0; i <= ms / 100; i++, Thread.Sleep(100))
                try
                {
                    // GetProcessById throws ArgumentException once no process has that ID, which
                    // counts as exited.
                    System.Diagnostics.Process.GetProcessById(pid).Dispose();
                    // In /proc stat the process state letter follows the closing parenthesis of
                    // the command name, and Z marks a zombie.
                    if (File.ReadAllText("/proc/" + pid + "/stat").Split(')')[1].Trim().StartsWith("Z")) return true;
                }
                catch (Exception e) when (e is ArgumentException || e is IOException) { return true; }
            return false;
        }

        // Shut down as the gallery does; the server process ends.
        static void ShutDown(TranscodeServerProxy proxy)
        {
            // Reads the PID before the shutdown request, so the wait follows the process that
            // received it.
            int server = ServerPid();
            proxy.Shutdown();
            Assert.True(Exits(server, 60000));
        }

        [Fact]
        public void ProxyRunsAJobOnTheServer()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ts" + Guid.NewGuid().ToString("N"));
            CompressionProfile profile;
            ITranscodeJob job = Jobs.PspJob(dir, out profile);
            int finished = 0;
            // Uses the shared profile directory as settings, which is where the statistics file is
            // looked for below.
            using (var proxy = new TranscodeServerProxy(ProfileStore.Dir))
            {
                proxy.FinishedJobsChanged += delegate { finished++; };
                proxy.AddJob(job);
                ITranscodeJob done = Jobs.WaitFinished(proxy);
                Assert.Equal(ErrorCode.OK, done.Result);
                Jobs.AssertPspFile(Path.Combine(dir, "out", "clip.mp4"));
                for (int i = 0; i < 100 && finished == 0; i++) Thread.Sleep(100); // the event follows the list
                // One finished job must raise exactly one notification through the proxy.
                Assert.Equal(1, finished);
                // the server keeps its statistics in the settings directory the proxy gave it
                Assert.True(File.Exists(Path.Combine(ProfileStore.Dir, "TranscoderStatistics.data")));

                // Ends the server within the test and asserts that its process goes.
                ShutDown(proxy);
            }
            Directory.Delete(dir, true);
        }

        // A settings directory of the test's own (its jobs are kept there), with the tests' profile registry.
        static string Settings(string dir)
        {
            // FullName gives the absolute settings path handed to the proxy.
            string settings = Directory.CreateDirectory(Path.Combine(dir, "settings")).FullName;
            // File.Copy throws if the target exists, so this depends on a new test directory each
            // time.
            File.Copy(Path.Combine(ProfileStore.Dir, "CompressionProfileManager3.data"), Path.Combine(settings, "CompressionProfileManager3.data"));
            return settings;
        }

        [Fact]
        public void ServerGoesOnAfterAFailedJob()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tf" + Guid.NewGuid().ToString("N"));
            CompressionProfile profile;
            // Both missing-source jobs still generate a real clip in dir through PspJob; only
            // their source path is changed afterwards.
            ITranscodeJob missing = Jobs.PspJob(dir, out profile), missingToo = Jobs.PspJob(dir, out profile);
            missing.Parameters[TranscodeJobParams.SourcePath] = Path.Combine(dir, "missing.mp4");
            missingToo.Parameters[TranscodeJobParams.SourcePath] = Path.Combine(dir, "missing2.mp4");
            // The fourth job uses dir/2 so its output does not collide with the third's
            // dir/out/clip.mp4.
            ITranscodeJob[] jobs = { missing, missingToo, Jobs.PspJob(dir, out profile), Jobs.PspJob(Path.Combine(dir, "2"), out profile) };
            using (var proxy = new TranscodeServerProxy(Settings(dir)))
            {
                foreach (ITranscodeJob job in jobs)
                    proxy.AddJob(job);
                // Results are compared in the order the jobs were added: the two failures must not
                // stop the two later jobs.
                Assert.Equal(new[] { ErrorCode.Failed, ErrorCode.Failed, ErrorCode.OK, ErrorCode.OK }, Jobs.WaitFinished(proxy, 4).Select(j => j.Result).ToArray());
                Jobs.AssertPspFile(Path.Combine(dir, "out", "clip.mp4"));
                Jobs.AssertPspFile(Path.Combine(dir, "2", "out", "clip.mp4"));

                ShutDown(proxy);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ShutdownKeepsTheActiveJob()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tk" + Guid.NewGuid().ToString("N"));
            CompressionProfile profile;
            ITranscodeJob active = Jobs.PspJob(dir, out profile), waiting = Jobs.PspJob(Path.Combine(dir, "2"), out profile);
            // The long source keeps the active job busy through the shutdown while the waiting job
            // sits behind it in dir/2.
            active.Parameters[TranscodeJobParams.SourcePath] = Clips.Make(dir, "long.mpg", "-f lavfi -i testsrc=duration=300:size=64x48:rate=25 -f lavfi -i sine=duration=300 -c:v mpeg2video -c:a mp2");
            // Both proxies get this same directory, which lets the restarted server find the jobs
            // it kept.
            string settings = Settings(dir);
            using (var proxy = new TranscodeServerProxy(settings))
            {
                // a client (the gallery) that takes its time over the stopped job
                proxy.ActiveJobChanged += delegate (object sender, ITranscodeJob oldJob, ITranscodeJob newJob, ITranscodeJob finished) { if (newJob == null) Thread.Sleep(2000); };
                proxy.AddJob(active);
                proxy.AddJob(waiting);
                double progress = 0;
                TimeSpan elapsed, remaining;
                // Waits for progress, up to 300 polls 100 ms apart, so the shutdown comes while
                // the job is running.
                for (int i = 0; i < 300 && progress == 0; i++, Thread.Sleep(100))
                    proxy.GetActiveJobStatistics(out progress, out elapsed, out remaining);
                Assert.Equal(active.ID, proxy.ActiveJob.ID);
                ShutDown(proxy);
            }
            // restarted, the server runs the job it stopped again
            using (var proxy = new TranscodeServerProxy(settings))
            {
                // The restarted server must finish both jobs, and the one stopped earlier, picked
                // by ID, must end OK.
                Assert.Equal(ErrorCode.OK, Jobs.WaitFinished(proxy, 2).Single(j => j.ID == active.ID).Result);
                ShutDown(proxy);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ServerShutsDownWhenIdle()
        {
            using (var proxy = new TranscodeServerProxy(ProfileStore.Dir))
            {
                // The default idle timeout is one minute.
                Assert.Equal(TimeSpan.FromMinutes(1), proxy.GetParameter("AutoshutdownTimespan"));
                int server = ServerPid();
                proxy.SetParameter("AutoshutdownTimespan", TimeSpan.FromSeconds(1));
                // With a one-second timeout and no jobs, the server must exit on its own within 60
                // seconds; no Shutdown call is made.
                Assert.True(Exits(server, 60000));
            }
        }
    }
}
