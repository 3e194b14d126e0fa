/*
 * Edits a streaming server's INI configuration through a single settings page. When the control's
 * window handle is created, it reads the HTTP port from the server INI and locates the profile INI
 * named there. It lists every profile with its video bitrate as the label and selects the
 * configured default. Changing the selection shows the profile's video and audio details, and
 * leaving the port box reverts text that is not an integer. `SettingsPageStreaming` hands this
 * control to the settings manager and forwards `Apply` to `OnApply`, which writes the port and the
 * chosen profile back to the server INI.
 */
namespace WELTETIX
{
   using System;
   using System.Drawing;
   using System.IO;
   using System.Collections.Specialized;
   using System.ComponentModel;
   using System.Globalization;
   using System.Windows.Forms;

   using WELTETIX.Misc.IO;
   using WELTETIX.Misc.Util;
   using WELTETIX.Translation;
   using WELTETIX.RALRONOR;

   public partial class SettingsStreaming : System.Windows.Forms.UserControl
   {
      public SettingsStreaming()
      {
         InitializeComponent();
         // Lets the control and its transparent labels show the themed form background behind
         // them.
         this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
         // The user control itself never takes focus; its child controls do.
         this.SetStyle(ControlStyles.Selectable, false);
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Loading happens once a window handle exists, when the page is first shown, rather than in
      /// the constructor.
      /// </summary>
      protected override void OnHandleCreated(System.EventArgs e)
      {
         base.OnHandleCreated(e);
         string appDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
         appDataFolder = Path.GetDirectoryName(InstallPath.StreamingServerIni);

         m_ServerIniFilename = InstallPath.StreamingServerIni;
         // The profile file name falls back to "Profiles.ini" when [LiveProfiles] has no Profiles
         // key; it is resolved in the server INI's directory.
         string name = Kernel32.GetPrivateProfileString("LiveProfiles", "Profiles", "Profiles.ini", m_ServerIniFilename);
         m_ProfileIniFilename = Path.Combine(appDataFolder, name);

         this.textBoxPort.GotFocus += new EventHandler(textBoxPort_GotFocus);
         this.textBoxPort.LostFocus += new EventHandler(textBoxPort_LostFocus);
         // Falls back to port "8000" when [HTTPD] has no Port entry.
         this.textBoxPort.Text = Kernel32.GetPrivateProfileString("HTTPD", "Port", "8000", m_ServerIniFilename);

         StringCollection section = Kernel32.GetPrivateProfileSection("Profiles", m_ProfileIniFilename);
         string defaultProfile = Kernel32.GetPrivateProfileString("LiveProfiles", "Default", "", m_ServerIniFilename);

         int defaultIndex = -1;
         foreach (string line in section)
         {
            // Only the key part of each "key=value" line is used as the profile's section name,
            // e.g. "hq=1" gives "hq".
            string[] array = line.Split(new Char[] { '=' });
            string videoSection = Kernel32.GetPrivateProfileString(array[0], "video", "", m_ProfileIniFilename);
            // A profile with no video section or no bitrate reads as 0, so its label is the
            // formatted value of 0.
            int bitrate = Kernel32.GetPrivateProfileInt(videoSection, "bitrate", 0, m_ProfileIniFilename);
            string bitrateText = TranslatorHelper.Bitrate2String(bitrate, "f0", 1000);
            // Pairs the bitrate label with the section name; `OnApply` and the selection handler
            // read the section name back from Value.
            NamedObject item = new NamedObject(bitrateText, array[0]);
            this.comboBoxProfile.Items.Add(item);
            if (defaultProfile == array[0])
            {
               // Records the index of the item just added; if several keys match, the last one
               // wins.
               defaultIndex = this.comboBoxProfile.Items.Count - 1;
            }
         }
         // Attached before `SelectedIndex` is set, so the initial selection also fills the info
         // label.
         this.comboBoxProfile.SelectedIndexChanged += new EventHandler(comboBoxProfile_SelectedIndexChanged);
         if (this.comboBoxProfile.Items.Count > 0)
         {
            // Falls back to the first profile when the default is not listed; with an empty list
            // nothing is selected and the info label keeps its designer text.
            this.comboBoxProfile.SelectedIndex = (defaultIndex < 0) ? 0 : defaultIndex;
         }

         Translator.Global.CultureChanged += new CultureChangedEventHandler(OnLocalize);
         // Applies the current culture at once, since `CultureChanged` fires only on later
         // changes.
         this.OnLocalize(Translator.Global.CurrentCulture);
      }


      public void OnApply()
      {
         NamedObject profile = this.comboBoxProfile.SelectedItem as NamedObject;
         // The port is written even when no profile is selected; the profile keys are written only
         // when one is.
         Kernel32.WritePrivateProfileString("HTTPD", "Port", this.textBoxPort.Text, m_ServerIniFilename);
         if (profile == null)
         {
            return;
         }
         // Both the Live and File sections get the same profile file name and the same default
         // profile.
         Kernel32.WritePrivateProfileString("LiveProfiles", "Profiles", "profiles.ini", m_ServerIniFilename);
         Kernel32.WritePrivateProfileString("LiveProfiles", "Default", (string)profile.Value, m_ServerIniFilename);
         Kernel32.WritePrivateProfileString("FileProfiles", "Profiles", "profiles.ini", m_ServerIniFilename);
         Kernel32.WritePrivateProfileString("FileProfiles", "Default", (string)profile.Value, m_ServerIniFilename);
      }

      private void OnLocalize(CultureInfo culture)
      {
         this.labelDesc.Text = TString.Translate("SettingsStreaming.Description");
         this.labelPort.Text = TString.Translate("SettingsStreaming.Port");
         this.labelProfile.Text = TString.Translate("SettingsStreaming.Profile");
      }

      private void textBoxPort_GotFocus(object sender, EventArgs e)
      {
         // Saves the text on entry so an invalid edit can be reverted on leaving.
         m_OldText = this.textBoxPort.Text;
      }

      private void textBoxPort_LostFocus(object sender, EventArgs e)
      {
         try
         {
            // Any text that `Int32.Parse` accepts is kept, e.g. "8080"; "80a" throws and reverts
            // to the text saved on focus.
            Int32.Parse(this.textBoxPort.Text);
         }
         catch
         {
            this.textBoxPort.Text = m_OldText;
         }
      }

      private void comboBoxProfile_SelectedIndexChanged(object sender, EventArgs e)
      {
         NamedObject profile = this.comboBoxProfile.SelectedItem as NamedObject;

         string videoSection = Kernel32.GetPrivateProfileString((string)profile.Value, "video", "", m_ProfileIniFilename);
         int videoBitrate = Kernel32.GetPrivateProfileInt(videoSection, "bitrate", 0, m_ProfileIniFilename);

         // For example, width 640 and height 480 give "Video: 640x480 @ " followed by the
         // formatted bitrate; missing keys read as 0.
         string text = string.Format("Video: {0}x{1} @ {2}\n",
            Kernel32.GetPrivateProfileInt(videoSection, "width", 0, m_ProfileIniFilename),
            Kernel32.GetPrivateProfileInt(videoSection, "height", 0, m_ProfileIniFilename),
            TranslatorHelper.Bitrate2String(videoBitrate, "f0", 1000));

         string audioSection = Kernel32.GetPrivateProfileString((string)profile.Value, "audio", "", m_ProfileIniFilename);
         int audioSamples = Kernel32.GetPrivateProfileInt(audioSection, "samplerate", 0, m_ProfileIniFilename);
         int audioBitrate = Kernel32.GetPrivateProfileInt(audioSection, "bitrate", 0, m_ProfileIniFilename);

         text += string.Format("Audio: {0} @ {1}",
            TranslatorHelper.Samplerate2String(audioSamples, "f0", 1000),
            TranslatorHelper.Bitrate2String(audioBitrate, "f0", 1000));

         this.labelInfo.Text = text;
      }


      private string m_ServerIniFilename;
      private string m_ProfileIniFilename;
      private string m_OldText;
   }


   //***************************************
   //*** SettingsPageStreaming
   //***************************************
   public class SettingsPageStreaming : SettingsBase
   {
      public SettingsPageStreaming()
      {
         // The minimum size matches the control's designer size, and `AppContext` sizes the form
         // from it.
         this.Id = "SettingsStreaming";
         this.OnLocalize();
         this.MinSize = new Size(270, 250);
      }

      public override Image GetImage(Size size)
      {
         return null;
      }

      protected override Control CreatePage()
      {
         // If constructing the control throws, null is returned and `m_Control` stays unset, so
         // `Apply` then runs only the base logic.
         try
         {
            m_Control = new SettingsStreaming();
            return m_Control;
         }
         catch
         {
         }
         return null;
      }

      protected override void OnLocalize()
      {
         base.OnLocalize();
         this.Text = TString.Translate("SettingsStreaming.Text");
      }

      public override bool HasApply
      {
         get
         {
            return true;
         }
      }

      public override bool HasCancel
      {
         get
         {
            return true;
         }
      }

      public override void Apply()
      {
         // The base apply runs first, then the control writes its values to the INI files.
         base.Apply();
         if (m_Control != null)
         {
            m_Control.OnApply();
         }
      }

      private SettingsStreaming m_Control;
   }
}
