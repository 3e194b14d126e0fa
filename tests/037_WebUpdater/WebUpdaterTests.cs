/*
 * Tests the web updater in small pieces. These are parsing an update XML into UpdateTask entries,
 * dropping updates the registry records as installed, downloading through HttpDownload from a
 * local folder, and deciding from the stored schedule whether to check again. Registry values
 * under the current user are changed and then set back, and GUID-based names keep runs from
 * clashing.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using WebUpdater;
using WELTETIX.Misc.IO;
using Xunit;

namespace Tests.WebUpdater
{
    public class WebUpdaterTests
    {
        /// <summary>
        /// Writes two updates: the first has a version and no Enabled attribute, and the second is
        /// marked Enabled="false" and has no version.
        /// </summary>
        static string UpdateFile(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<Updates Product=\"TVCenter\">" +
                "<Update Name=\"" + name + "\" File=\"setup/" + name + ".exe\" Version=\"5.2\" Severity=\"Recommended\"/>" +
                "<Update Name=\"Logos " + name + "\" File=\"logos.exe\" Severity=\"Optional\" Enabled=\"false\"/></Updates>");
            return path;
        }

        [Fact]
        public void ParsesAnUpdateFileIntoItsUpdates()
        {
            string name = Guid.NewGuid().ToString("N");
            var parser = new ParseUpdateFile();
            UpdateData data = parser.Run(UpdateFile(name));
            Assert.Equal("TVCenter", parser.Product);
            UpdateTask first = data.UpdateList[0], second = data.UpdateList[1];
            // Enabled comes out true when the attribute is absent.
            Assert.Equal(new object[] { name, "setup/" + name + ".exe", "5.2", "Recommended", true },
                new object[] { first.TaskName, first.TaskFile, first.UpdateVersion, first.Severity, first.Enabled });
            Assert.False(second.Enabled);
        }

        [Fact]
        public void ListsOnlyUpdatesTheRegistryDoesNotHoldAsInstalled()
        {
            string name = Guid.NewGuid().ToString("N");
            // The state key is the update name followed by its file. The installed first update is
            // dropped, while the merely downloaded second one stays in the list.
            WebUpdaterController.SetFeatureUpdateState(name + "setup/" + name + ".exe", UpdateStates.STATUS_INSTALLED);
            WebUpdaterController.SetFeatureUpdateState("Logos " + name + "logos.exe", UpdateStates.STATUS_DOWNLOADED);
            var names = new ParseUpdateFile().Run(UpdateFile(name)).UpdateList.Select(t => t.TaskName).ToArray();
            // The first update is set back to unknown before asserting, so a failed assert does
            // not leave it marked installed.
            WebUpdaterController.SetFeatureUpdateState(name + "setup/" + name + ".exe", UpdateStates.STATUS_UNKNOWN);
            Assert.Equal(new[] { "Logos " + name }, names);
        }

        [Fact]
        public void DownloadsAnUpdateFromALocalFolderWithProgress()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "setup"));
            File.WriteAllBytes(Path.Combine(folder, "setup", "a.exe"), new byte[100000]);
            string target = Path.Combine(folder, "a.exe");
            long last = 0, total = 0;
            // as DownloadInstall.Download does: -url, "/", the update's file
            var download = new HttpDownload { BufferSize = 32768 };
            // A plain folder path serves as the URI, and the progress callback keeps only the
            // latest total and bytes so far.
            IAsyncDownloadResult result = download.BeginDownload(new Uri(folder + "/" + "setup/a.exe"), target,
                (r, t, soFar, start) => { total = t; last = soFar; }, null);
            // EndDownload returns null when the download succeeded.
            Assert.Null(download.EndDownload(result));
            Assert.False(result.Failed);
            // However the file was split into reads, the last callback must report all 100000
            // bytes, and the target must hold them.
            Assert.Equal(new long[] { 100000, 100000, 100000 }, new[] { total, last, new FileInfo(target).Length });
            Directory.Delete(folder, true);
        }

        static object Reg(string name, object value = null)
        {
            // CreateSubKey opens the key or creates it. The previous value is read before any new
            // one is written, so callers can restore it.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\WELTETIX Systems\WebUpdater"))
            {
                object old = key.GetValue(name);
                if (value != null) key.SetValue(name, value);
                return old;
            }
        }

        [Fact]
        public void ChecksForUpdatesOnlyWhenTheScheduleIsDue()
        {
            object freq = Reg("Frequence", "2"); // weekly
            object last = Reg("LastRun", DateTime.Now.AddDays(-3).Ticks.ToString());
            // With a weekly schedule, a last run three days ago is not due, while eight days ago
            // is.
            bool early = new WebUpdaterController().NeedToCheckForUpdates();
            Reg("LastRun", DateTime.Now.AddDays(-8).Ticks.ToString());
            bool due = new WebUpdaterController().NeedToCheckForUpdates();
            // Reading while restoring returns the LastRun left by the due check, which must be
            // within a minute of now. The asserts run only after both values are restored, so a
            // failure leaves the registry as it was, with "0" and "1" used when no value existed.
            long stamped = long.Parse((string)Reg("LastRun", last ?? "0"));
            Reg("Frequence", freq ?? "1");
            Assert.False(early);
            Assert.True(due);
            Assert.True(DateTime.Now.Ticks - stamped < TimeSpan.TicksPerMinute);
        }
    }
}
