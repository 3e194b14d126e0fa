/*
 * Runs a single-instance settings application that hosts one streaming settings page. If another
 * instance is already running, `Main` activates it and returns; otherwise it builds this context
 * and runs it. The constructor applies an optional language from the machine registry and
 * registers XML translations found next to the executable. It then loads the colour theme stored
 * in user settings and builds a settings form that shows only the streaming page. As a message
 * filter it opens a culture-specific help file on Alt+F1 and closes the main form on Alt+F4, and
 * user settings are saved when the application exits.
 */
namespace WELTETIX 
{
   using System;
   using System.IO;
   using System.Reflection;
   using System.Drawing;
   using System.Windows.Forms;
   using System.Globalization;

   using Microsoft.Win32;

   using WELTETIX.RALRONOR;
   using WELTETIX.Misc.App;
   using WELTETIX.Misc.Util;
   using WELTETIX.Translation;
   using WELTETIX.BaseControls;
   
   public class AppContext : ApplicationContext, IMessageFilter
   {
      [STAThread]
      static void Main(string[] args) 
      {
         // When an instance is already running, that instance is activated and this process ends
         // without creating a context.
         if (AppHelper.ActivateRunningInstance())
         {
            return;
         }
         // Stored in the static field first, so `GlobalInstance` returns this context while the
         // message loop runs.
         s_AppContext = new AppContext(args);
         Application.Run(s_AppContext);
      }

      //***************************************
      //*** Construction/Destruction
      //***************************************
      public AppContext(string[] args) 
      {
         m_UserSettings = new UserSettings();
         // With AutoSave off, user settings reach storage only through the explicit `Save` in
         // `OnApplicationExit`.
         m_UserSettings.AutoSave = false;

         //***************************************
         //*** Read machine settings
         //***************************************
         const string machinePath = @"Software\WELTETIX Systems\MediaStreaming";
         // `OpenSubKey` returns null when the key does not exist; the translator then keeps its
         // current culture.
         RegistryKey machineKey = Registry.LocalMachine.OpenSubKey(machinePath);
         if (machineKey != null)
         {
            object val = machineKey.GetValue("Language");
            // The culture is switched only when a Language value exists and `IsValidLanguage`
            // accepts it.
            if (   (val != null)
               && TranslatorHelper.IsValidLanguage((string)val)
               )
            {
               Translator.Global.CurrentCulture = new CultureInfo((string)val);
            }
         }

         //***************************************
         //*** Load resource manager
         //***************************************
         Assembly asm = Assembly.GetExecutingAssembly();
         string dir = Path.GetDirectoryName(asm.Location);
         // Translations are looked up in the executable's directory under the assembly's simple
         // name.
         XmlTranslatorProvider translatorProvider = new XmlTranslatorProvider(dir, asm.GetName().Name);
         Translator.Global.Add(translatorProvider, true);

         //***************************************
         //*** Load color theme
         //***************************************
         const string userPath = "CaptureView";
         // Falls back to "Liquid" when no theme id is stored under "CaptureView".
         string currentThemeId = UserSettings.Global.GetValue(userPath, "CurrentThemeId", "Liquid");

         //***************************************
         //*** Load color theme
         //***************************************
         string themeDir = Path.Combine(dir, "Themes");
         XmlThemeManager themeManager = XmlThemeManager.GlobalInstance;
         // Theme descriptions from the Themes subfolder must be scanned before `LoadTheme` can
         // resolve the requested id.
         themeManager.ScanThemeInfos(themeDir, "App.xml");
         themeManager.LoadTheme(currentThemeId, true);

         // Writes back the id the manager reports as current after loading, so the stored value
         // matches the theme in use.
         UserSettings.Global.SetValue(userPath, "CurrentThemeId", themeManager.CurrentThemeId);

         Application.ApplicationExit += new System.EventHandler(this.OnApplicationExit);
         // From here on, `PreFilterMessage` sees this thread's messages before they are dispatched
         // to controls.
         Application.AddMessageFilter(this);

         //***************************************
         //*** Create and show form
         //***************************************
         EventPool.SendNotify(this, EventIDs.AppLoading);

         SettingsForm form = SettingsForm.CreateInstance(false);
         SettingsControl ctrl = form.SettingsControl;
         ISettingsManager mgr = ctrl.SettingsManager;

         ctrl.BackColor = Color.Transparent;
         // The tree, caption and tree view are hidden because the form hosts a single page.
         ctrl.TreeMode = TreeMode.None;
         ctrl.CaptionPanelVisible = false;
         ctrl.TreeViewVisible = false;

         form.Text = TString.Translate("Common.AppName");
         form.StartPosition = FormStartPosition.CenterScreen;

         SettingsBase page = new SettingsPageStreaming();
         // The form takes the page's minimum size (270x250) before the page is added.
         form.Size = page.MinSize;
         mgr.Add(page);
         // Called after the page is added so the control shows it.
         ctrl.UpdateUi();

         // Setting MainForm makes ApplicationContext end the message loop once this form closes.
         this.MainForm = form;
         form.Show();
         EventPool.SendNotify(this, EventIDs.AppLoaded);
      }

      //***************************************
      //*** Methods
      //***************************************
      public void CloseAll()
      {
         // Closing the main form ends the message loop through the MainForm link.
         this.MainForm.Close();
      }

      //***************************************
      //*** Properties
      //***************************************
      public static AppContext GlobalInstance
      {
         get
         {
            return s_AppContext;
         }
      }

      private void OnApplicationExit(Object sender, System.EventArgs e)
      {
         // Needed because AutoSave is off; without this call, changed user settings would not be
         // persisted.
         m_UserSettings.Save();
      }

      private void OnHelpRequested(object sender, System.Windows.Forms.HelpEventArgs e)
      {
         // For example, culture "de-DE" gives "MovieCapture_de-DE.chm" in the entry assembly's
         // directory.
         string fileName = "MovieCapture_" + Translator.Global.CurrentCulture.Name + ".chm";
         string fileSpec = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), fileName);

         // Help is shown only when the file exists; otherwise the event stays unhandled and
         // nothing opens.
         e.Handled = File.Exists(fileSpec);
         if (e.Handled)
         {
            Control ctrl = sender as Control;
            Help.ShowHelp(ctrl, fileSpec);
         }
      }

      private void OnFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         e.Cancel = false;
         EventPool.SendNotify(this, EventIDs.AppWillExit);
      }

      private void OnFormClosed(object sender, System.EventArgs e)
      {
         this.ExitThread();
      }

      //***************************************
      //*** IMessageFilter Members
      //***************************************
      public bool PreFilterMessage(ref System.Windows.Forms.Message m)
      {
         // Windows sends WM_SYSKEYDOWN for keys pressed while Alt is held, and for F10.
         const int WM_SYSKEYDOWN = 0x0104;

         if (m.Msg == WM_SYSKEYDOWN)
         {
             if (m.WParam == (IntPtr)Keys.F1)
             {
                 // Alt+F1 opens help, but the method still returns false, so the message continues
                 // to its target.
                 OnHelpRequested((Form)this.MainForm, new HelpEventArgs(Cursor.Position));
             }
             else if (m.WParam == (IntPtr)Keys.F4)
             {
                 // Alt+F4 is consumed here: the main form closes and returning true stops further
                 // dispatch.
                 this.CloseAll();
                 return true;
             }
         }
         return false;
      }

      private static AppContext s_AppContext;
      private UserSettings m_UserSettings;
   }
}
