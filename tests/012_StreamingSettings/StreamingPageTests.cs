/*
 * Writes a streaming server INI with port 8000 and default live profile B, plus a list of two
 * profiles, then builds the streaming settings page. The page must show the port, select B at
 * index 1 and describe its 720x576 video. The test then switches to A and port 8090, applies, and
 * reads the values back with GetPrivateProfileString.
 */
using System;
using System.IO;
using System.Windows.Forms;
using WELTETIX;
using WELTETIX.Misc.IO;
using Xunit;

namespace Tests.StreamingSettings
{
   public class StreamingPageTests
   {
      [Fact]
      public void PageShowsProfileDetailsAndAppliesPortAndProfile()
      {
         // An X display must exist before any WinForms control is created.
         XDisplay.Ensure();
         string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingServer");
         string ini = Path.Combine(dir, "StrmServer.ini");
         Directory.CreateDirectory(dir);
         File.WriteAllText(ini, "[HTTPD]\nPort=8000\n[LiveProfiles]\nProfiles=Profiles.ini\nDefault=B\n");
         File.WriteAllText(Path.Combine(dir, "profiles.ini"), "[Profiles]\nA=1\nB=1\n[A]\nvideo=VA\naudio=AA\n[B]\nvideo=VB\naudio=AB\n"
            + "[VA]\nwidth=320\nheight=240\nbitrate=300000\n[VB]\nwidth=720\nheight=576\nbitrate=1500000\n"
            + "[AA]\nsamplerate=22050\nbitrate=48000\n[AB]\nsamplerate=48000\nbitrate=128000\n");

         SettingsPageStreaming page = new SettingsPageStreaming();
         Control c = page.Page;
         // Reading Handle forces the page's window to be created.
         Assert.NotEqual(IntPtr.Zero, c.Handle);
         ComboBox profiles = (ComboBox)c.Controls["comboBoxProfile"];
         Control info = c.Controls["labelInfo"];
         Assert.Equal("8000", c.Controls["textBoxPort"].Text);
         Assert.Equal(1, profiles.SelectedIndex);
         Assert.Contains("720x576", info.Text);

         c.Controls["textBoxPort"].Text = "8090";
         profiles.SelectedIndex = 0;
         Assert.Contains("320x240", info.Text);
         page.Apply();
         c.Dispose();

         Assert.Equal("8090", Kernel32.GetPrivateProfileString("HTTPD", "Port", "", ini));
         Assert.Equal("A", Kernel32.GetPrivateProfileString("LiveProfiles", "Default", "", ini));
         // Apply must also write A as the FileProfiles default, a section the INI did not have.
         Assert.Equal("A", Kernel32.GetPrivateProfileString("FileProfiles", "Default", "", ini));
      }
   }
}
