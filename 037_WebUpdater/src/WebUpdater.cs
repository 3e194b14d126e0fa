/*
 * Runs the update wizard as a state loop. It downloads an update description file from a
 * configured URL into a download folder, parses it into update tasks and title translations, and
 * then leads the user through the welcome, selection, install and closing dialogs. Run repeatedly
 * calls the handler for the current state, and each handler returns the next state. The parsed
 * UpdateData and the static product name are shared with SelectUpdatesUI through UpdateList,
 * Product and TranslateTitle, so GetParseFileAndUpdate has to run before the selection dialog
 * opens. Settings such as the download path, check frequency, last run time and per-feature states
 * are stored under a current-user registry key, and most of the getters create that key and write
 * a default value when it is missing.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using WELTETIX.Misc.IO;
using WELTETIX.Translation;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WebUpdater
{
    public class WebUpdaterController
    {
        private const string rAskVal = "AskForUpdate";
        /// <summary>
        /// Current-user registry key that holds all of WebUpdater's own settings and the feature
        /// states named by CRC.
        /// </summary>
        private const string rKey = @"Software\WELTETIX Systems\WebUpdater";
        private const string rVal = "Path";
        private const string rValFrequence = "Frequence";
        private const string rValLastRun = "LastRun";
        private const string rValLangPath = "General.LanguagePath";
        /// <summary>
        /// Separate key that is read only for the language path and the language.
        /// </summary>
        private const string rKeyPMC = @"Software\WELTETIX Systems\MediaCenter";
        private const string rValLang = "General.Language";
        /// <summary>
        /// Base URL of the update site. The update file name m_Document is appended to it when
        /// downloading.
        /// </summary>
        private static string m_Url = Global.GetValue("url");
        /// <summary>
        /// Static, so the product read by the last parse is visible to every controller instance.
        /// </summary>
        private static string m_Product = null;

        /// <summary>
        /// Only a failed download sets this. When the file downloads but yields no tasks, the value
        /// is left unchanged.
        /// </summary>
        private ErrorCodes _lastError;
        public WebUpdaterController()
        {
        }
        public List<UpdateTask> UpdateList
        {
            get
            {
                // Each call to GetParseFileAndUpdate replaces m_UpdateData, so any list taken
                // earlier refers to the old data.
                return m_UpdateData.UpdateList;
            }
        }
        public string Product
        {
            get
            {
                return m_Product;
            }
        }

        /// <summary>
        /// Here we control the flow of the application
        /// </summary>
        public void Run()
        {
            // The starting state is ST_CHECK_UPDATE_SILENCE when Global has a value for "s", and
            // ST_INTRO otherwise. The silent path skips the welcome page and error message boxes,
            // and ends without any dialog if there are no updates. The loop returns on no updates,
            // error, completed or exit.
            for (; ; )
            {
                switch (m_State)
                {
                    case WebUpdaterState.ST_INTRO:
                        m_State = DoIntro();
                        break;
                    case WebUpdaterState.ST_CHECK_UPDATE_SILENCE:
                        m_State = SilentCheckForUpdates();
                        break;
                    case WebUpdaterState.ST_GET_UPDATES:
                        m_State = DoCheckForUpdates();
                        break;
                    case WebUpdaterState.NO_UPDATES:
                        NoUpdates();
                        return;
                    case WebUpdaterState.ST_INSTALL:
                        m_State = DoInstallUpdates();
                        break;
                    case WebUpdaterState.ST_COMPLETED_WITHOUT_INFO:
                    case WebUpdaterState.ST_ERROR:
                        return;
                    case WebUpdaterState.ST_COMPLETED:
                        DoGetOut(true);
                        return;
                    case WebUpdaterState.ST_EXIT:
                        DoGetOut(false);
                        return;
                    default:
                        // An unknown state is turned into ST_ERROR, which makes the next pass
                        // return.
                        m_State = WebUpdaterState.ST_ERROR;
                        break;
                }
            }
        }

        /// <summary>
        /// Download folder where the download files are kept
        /// </summary>
        public string DownloadFolder
        {
            get
            {
                // The folder is created on every read. If creation fails the error is ignored and
                // the path is returned anyway, so a later download or parse may fail instead.
                string folder = PatchPath;
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch {}
                return folder;
            }
            set
            {
            }
        }

        public string GetDefaultWebPath()
        {
            string path = Path.GetTempPath();
            return path;

        }
        //
        //  Retrieve the updates from the web site
        //  and parse the file (eg translations and other updates)
        //  Typically the update file would contain updates for the driver
        // and the Media Center so the controller takes care of the details.
        //
        public bool GetParseFileAndUpdate()
        {
            // On a failed download this records ERR_FILE_NOT_FOUND, so that DoIntro can show a
            // message instead of the no-updates page.
            if (!GetUpdateFile())
            {
                Console.WriteLine("could not retrieve the file from the WEB site");
                _lastError = ErrorCodes.ERR_FILE_NOT_FOUND;
                return false;
            }
            ParseUpdateFile parser = new ParseUpdateFile();
            // Parses the same local path that GetUpdateFile wrote to, which is the download folder
            // plus the document name.
            m_UpdateData = parser.Run(Path.Combine(DownloadFolder, m_Document));
            m_Product = parser.Product;
            // Returns true only when the parsed file yields at least one task.
            return UpdateList.Count > 0;
        }

        /// <summary>
        /// Based on the user's setting and the date verification, we check if we 
        /// need to update WebUpdater
        /// </summary>
        /// <returns></returns>
        public bool NeedToCheckForUpdates()
        {
            // We support a forced update that overrides all settings
            if (Global.GetValue("c") != null)
                return true;

            // check if we are even supposed to do updates
            long frequenceInDays = GetUpdateInDays();
            // A frequency of 0 means never check, unless the check is forced through "c".
            if (frequenceInDays == 0)
                return false;

            // check if its time to update or not
            long lastRun = System.Convert.ToInt64(LastRun);
            // LastRun holds DateTime ticks. Its default is "0", which is year 1, so the first
            // scheduled check always proceeds.
            DateTime time = new DateTime(lastRun);
            long now = DateTime.Now.Ticks;
            DateTime nextTime = new DateTime(now);
            // Example: with the weekly setting (7 days) and a last run on the 1st at 10:00, checks
            // are refused until the 8th at 10:00.
            if (time.AddDays(frequenceInDays) > nextTime)
                return false;

            // The time is stored only when a scheduled check proceeds. A forced check returns
            // earlier and leaves LastRun untouched.
            LastRun = now.ToString();
            return true;
        }

        /// <summary>
        /// Translate a resource if possible from the current translation file
        /// used mostly for translation from xxx-eng.dll to xxx-cze.dll for
        /// example
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public string TranslateTitle(string title)
        {
            if(m_UpdateData == null)
                return title;

            string str;
            // A title that has no entry in the parsed translation table is returned unchanged.
            if (!m_UpdateData.Translations.TryGetValue(title, out str))
                return title;

            return str;
		}

		/// <summary>
		/// This method is used to set the update var for a common task
		/// </summary>
		/// <param name="key">String used to generate the CRC key</param>
		/// <param name="state">State to store</param>
		/// <returns>true/false indicating if we stored this value</returns>
		public static bool SetFeatureUpdateState(string key, UpdateStates state)
		{
			// Compute the CRC as a string to use it as a registry value name
			byte[] arr = ASCIIEncoding.ASCII.GetBytes(key);
			// The value name is the CRC-CCITT of the key's ASCII bytes, cut to 16 bits and written
			// as a decimal string. Different keys can share a name if their CRCs collide.
			CRCCalc calc = new CRCCalc();
			calc.Init(CRCCalc.CRCCode.CRC_CCITT);
			SetCRCKey(((ushort)calc.crctablefast(arr)).ToString(), state);
			return true;
		}

		/// <summary>
		/// This method returns the stored state for a common task
		/// </summary>
		/// <param name="key">This string is used to generate the CRC that 
		/// is used as the key entry</param>
		/// <returns>The state, it will be unknown if we have nothing stored</returns>
		public static UpdateStates GetCRCKey(string key)
		{
			// The key argument is used directly as the registry value name. To read a state
			// written by SetFeatureUpdateState, a caller must pass the CRC string, not the
			// original text.
			UpdateStates state = UpdateStates.STATUS_UNKNOWN;

			RegistryKey registrykey = Registry.CurrentUser.CreateSubKey( rKey );
			if ( registrykey != null )
			{
				object obj = registrykey.GetValue( key );
				if ( obj != null )
				{
					try
					{
						// If the stored value cannot be cast, the exception is swallowed and the
						// state stays STATUS_UNKNOWN.
						state = (UpdateStates)obj;
					}
					catch {}
				}
				registrykey.Close();
			}
			return state;
		}

		public static void SetCRCKey(string key, UpdateStates val)
		{
			RegistryKey registrykey = Registry.CurrentUser.CreateSubKey( rKey );
			if ( registrykey != null )
			{
				// The state is stored as its integer value, which GetCRCKey casts back.
				registrykey.SetValue( key, (int)val );
				registrykey.Close();
			}
		}

		public string LanguagePath
		{
			get
			{
				// Reading this property creates the key if needed and writes an empty value when
				// it is absent. A missing or empty value returns an empty string.
				RegistryKey registrykey = Registry.CurrentUser.CreateSubKey( rKeyPMC );
				string defValue = string.Empty;
				if ( registrykey != null )
				{
					string path = defValue;
					try
					{
                        object obj = registrykey.GetValue(rValLangPath);
						if ( obj != null )
                            path = obj.ToString();
                        else
                            registrykey.SetValue(rValLangPath, defValue);
                    }
					catch {;}
					registrykey.Close();
					if(!path.Equals(""))
					    return path;
                    return defValue;
				}
				return defValue;
			}
		}

        public string Language
        {
            get
            {
                // Works the same way as LanguagePath, but for the language value under the same
                // key.
                RegistryKey registrykey = Registry.CurrentUser.CreateSubKey(rKeyPMC);
                String defValue = string.Empty;
                if (registrykey != null)
                {
                    String value = defValue;
                    try
                    {
                        object obj = registrykey.GetValue(rValLang);
                        if (obj != null)
                            value = obj.ToString();
                        else
                            registrykey.SetValue(rValLang, defValue);
                    }
                    catch { ;}
                    registrykey.Close();
                    if(value != string.Empty)
                        return value;
                    return defValue;
                }
                return defValue;
            }
        }


        /// <summary>
        /// Retrieve the frequency in days the user wants us to treat the
        /// Web site
        /// </summary>
        /// <returns></returns>
        private long GetUpdateInDays()
        {
            // If UpdateFrequency does not parse, the value stays -1 and falls into the default
            // case, giving a daily check.
            int freqInDays = -1;
            
            try
            {
                freqInDays = System.Convert.ToInt32(UpdateFrequency);
            }
            catch {;}

            int freq = freqInDays;
            // Maps the stored setting to days: 0 is never, 2 is 7, 3 is 14, 4 is 30, and 1 or any
            // other value is 1.
            switch (freq)
            {
                case 0: //never
                    return 0;
                case 1: //Always Daily
                default:
                    return 1;
                case 2: //Weekly
                    return 7;
                case 3: //Every Two Weeks
                    return 14;
                case 4:   //Monthly
                    return 30;
            }
        }

        /// <summary>
        /// ST_INSTALL
        /// </summary>
        /// <returns></returns>
        private WebUpdaterState DoInstallUpdates()
        {
            DownloadInstall download = new DownloadInstall(this, m_Url);
            download.HeaderTitleForPage = Translator.Global.Localize("INSTALL_TOSTART");
            download.HeaderTextForPage = Translator.Global.Localize("INSTALL_TOSTART_TEXT");
            download.NextButtonVisible = false;

            // Retry goes back to the selection page without downloading the update file again.
            // Only an OK result with bComplete set counts as completed, and anything else exits.
            DialogResult res = download.ShowDialog();
            if (DialogResult.Retry == res)
                return WebUpdaterState.ST_GET_UPDATES;
            if (DialogResult.OK == res && download.bComplete )
                return WebUpdaterState.ST_COMPLETED;

            return WebUpdaterState.ST_EXIT;
        }

        //
        //  retrieving the update file
        //
        private bool GetUpdateFile()
        {
            // The remote file name and the local file name are both m_Document.
            string path = Path.Combine(DownloadFolder, m_Document);
            HttpDownload download = new HttpDownload();
            try
            {
                System.Uri uri = new System.Uri(m_Url + "/" + m_Document);
                IAsyncDownloadResult res = download.BeginDownload(uri, path);
                // Wait for the result to be received.
                res.AsyncWaitHandle.WaitOne();
                // A null result from EndDownload is taken as success. Any exception, such as a
                // malformed URI, returns false.
                return download.EndDownload(res) == null;
            }
            catch {
            }
            return false;
        }
        
        /// <summary>
        /// Name of the update description file, taken from Global under "f". It is also written
        /// into the startup command by AddWebUpdateToRegistry.
        /// </summary>
        private string m_Document = Global.GetValue("f");

        /// <summary>
        /// Silently performs the check for the updates
        /// </summary>
        /// <returns></returns>
        private WebUpdaterState SilentCheckForUpdates()
        {

            // With updates present, the silent path goes straight to the selection dialog.
            // Otherwise it ends without showing anything.
            if (GetParseFileAndUpdate())
                return WebUpdaterState.ST_GET_UPDATES;

            return WebUpdaterState.ST_COMPLETED_WITHOUT_INFO;
        }
        /// <summary>
        /// ST_GET_UPDATES
        /// </summary>
        /// <returns></returns>
        private WebUpdaterState DoCheckForUpdates()
        {
            SelectUpdatesUI update = new SelectUpdatesUI(this);
            update.HeaderTitleForPage = Translator.Global.Localize("CHECK_UDPATE");
            update.HeaderTextForPage = Translator.Global.Localize("CHECK_UDPATE_TEXT");
            // The selection dialog is built after parsing, so its list fills from the current
            // UpdateList when it loads.
            update.NextMessageForPage = Translator.Global.Localize("textBottom.Text");

            DialogResult result = update.ShowDialog();
            if (DialogResult.Cancel == result)
                return WebUpdaterState.ST_EXIT;

            // Despite its name, this becomes true as soon as any row is checked.
            bool noCheck = false;
            foreach (UpdateListViewItem lvi in update.listViewUpdates.Items)
            {
                //look for this element
                foreach (UpdateTask task in UpdateList)
                {
                    // Rows hold only the file name and translated title, so tasks are found by
                    // comparing both. Every task that matches a row takes that row's check state.
                    if (task.TaskFile == lvi.FileName && TranslateTitle(task.TaskName) == lvi.Text)
                    {
                        task.Enabled = lvi.Checked;
                        noCheck |= lvi.Checked;
                    }
                }
            }
            // If nothing is checked, the wizard exits instead of installing.
            if(!noCheck)
                return WebUpdaterState.ST_EXIT;
            return WebUpdaterState.ST_INSTALL;
        }

        /// <summary>
        /// ST_INTRO
        /// </summary>
        private WebUpdaterState DoIntro()
        {
            if (!GetParseFileAndUpdate())
            {
                // An error is reported only when _lastError is set. A download that succeeds with
                // no tasks goes to the no-updates page instead.
                if (_lastError != ErrorCodes.NoError)
                {
                    string localized = Translator.Global.Localize(_lastError.ToString());
                    string caption = Translator.Global.Localize("ERROR");
                    MessageBox.Show(localized, caption);
                    return WebUpdaterState.ST_ERROR;
                }
                return WebUpdaterState.NO_UPDATES;
            }
            WebUpdaterInfoPage wup = new WebUpdaterInfoPage();
            wup.TextForButton = Translator.Global.Localize("btnNext.Text");
            // WELCOME_EXPLAIN is a format string that receives the product read by the parse.
            wup.ExplanationTextForPage = string.Format(Translator.Global.Localize("WELCOME_EXPLAIN"), Product);
            wup.TextForBottom = Translator.Global.Localize("textBottom.Text");
            wup.TextForHeader = Translator.Global.Localize("WELCOME_HEADER");
            wup.EnbableCheckbox(false);

            DialogResult result = wup.ShowDialog();
            if (DialogResult.Cancel == result)
                return WebUpdaterState.ST_EXIT;
            return WebUpdaterState.ST_GET_UPDATES;
        }

        /// <summary>
        /// NO_UPDATES
        /// </summary>
        private void NoUpdates()
        {
            WebUpdaterInfoPage wup = new WebUpdaterInfoPage();
            wup.ExplanationTextForPage = Translator.Global.Localize("WIZARD_NO_UPDATE_DONE");
            wup.TextForHeader = Translator.Global.Localize("WIZARD_NO_UPDATE");
            wup.Text = Translator.Global.Localize("WIZARD_TITLE");
            wup.EnbableCheckbox(false);
            wup.ShowDialog();
        }

        /// <summary>
        /// Called when we are done with either a successful and UI based
        /// update or if the user aborted the update. If we succeeded we simply
        /// run this one method
        /// </summary>
        private void DoGetOut(bool completed)
        {
            WebUpdaterInfoPage wup = new WebUpdaterInfoPage();
            wup.EnbableCheckbox(false);
            // The completed branch uses the completed title and text. The other branch uses the
            // aborted texts and the warning picture.
            if (completed)
            {
                wup.ExplanationTextForPage = Translator.Global.Localize("WIZARD_DONE"); // stateMessage_ was localized before the table was loaded
                wup.TextForHeader = Translator.Global.Localize("WIZARD_COMPLETED_TITLE");
                wup.Text = Translator.Global.Localize("WIZARD_COMPLETED_TITLE");
            }
            else
            {
                wup.TextForHeader = Translator.Global.Localize("WIZARD_ABORTED_TITLE");
                wup.Text = Translator.Global.Localize("WIZARD_ABORTED_TITLE");
                wup.ExplanationTextForPage = Translator.Global.Localize("WIZARD_ABORTED");
                wup.ShowPictureSign(true);
            }
            if (completed)
                wup.ShowDialog();
        }

        /// <summary>
        /// Ask the user if he want to update
        /// </summary>
        private bool AskForUpdate
        {
            get
            {
                // If the value is missing or does not convert, the property reports true.
                bool askForUpdate = true;
                RegistryKey registrykey = Registry.CurrentUser.CreateSubKey(rKey);
                if (registrykey != null)
                {
                    object obj = registrykey.GetValue(rAskVal);
                    if (obj != null)
                    {
                        try
                        {
                            askForUpdate = System.Convert.ToBoolean(obj);
                        }
                        catch { }
                    }
                    registrykey.Close();
                }
                return askForUpdate;
            }
            set
            {
                RegistryKey registrykey = Registry.CurrentUser.CreateSubKey(rKey);
                if (registrykey != null)
                {
                    // A bool is stored as its string form, which Convert.ToBoolean parses back.
                    // Setting true also registers the startup entry.
                    registrykey.SetValue(rAskVal, value);
                    registrykey.Close();
                    //Add the Web updater to the registry
                    if (value)
                        AddWebUpdateToRegistry();
                }
            }
        }

        private void AddWebUpdateToRegistry()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // The default location is under Program Files. An existing SharedPath directory
            // registered under the machine key replaces it.
            string sharedWebUpdaterPath = Path.Combine(dir, Path.Combine("WELTETIX Systems\\", "Shared Files"));

            //let's check if we find the registry path where is stored the shared files
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\WELTETIX Systems");
            if (key != null)
            {
                string sharedPath = Convert.ToString(key.GetValue("SharedPath"));
                if ((sharedPath != null) && Directory.Exists(sharedPath))
                {
                    sharedWebUpdaterPath = sharedPath;
                }
                key.Close();
            }

            try
            {
                // Writes a machine-wide Run entry so Windows launches WebUpdater at logon in
                // silent mode with the current document name. Failures, such as missing write
                // access, are only printed to the console.
                key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
                if (key != null)
                {
                    string value = string.Format("\"" + sharedWebUpdaterPath + "\\Programs\\WebUpdater\\WebUpdater.exe\" -s  -f={0} -url=http://www.updates.example/Portals/WebUpdaterFiles", m_Document);
                    key.SetValue("WELTETIX WebUpdater", value);
                    key.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error : " + e.Message);
            }
        }

        /// <summary>
        /// Path where we expect to find the files
        /// </summary>
        private string PatchPath
        {
            get
            {
                RegistryKey registrykey = Registry.CurrentUser.CreateSubKey(rKey);
                // The default is the system temp path. It is written back when no path is stored,
                // and it is also used when the stored path is empty.
                string defValue = GetDefaultWebPath();
                if (registrykey != null)
                {
                    string path = defValue;
                    object obj = registrykey.GetValue(rVal);
                    if (obj != null)
                        path = obj.ToString();
                    else
                        registrykey.SetValue(rVal, defValue);
                    registrykey.Close();
                    if(path != string.Empty)
                        return path;
                    return defValue;
                }
                return defValue;
            }
            set
            {
                RegistryKey registrykey = Registry.CurrentUser.CreateSubKey(rKey);
                if (registrykey != null)
                {
                    registrykey.SetValue(rVal, value);
                    registrykey.Close();
                }
            }
        }

        /// <summary>
        /// How often do we check in days. 
        /// </summary>
        private string UpdateFrequency
        {
            get
            {
                RegistryKey registrykey = Registry.CurrentUser.CreateSubKey(rKey);
                //Default frequency is set for every day
                string defValue = "1";
                if (registrykey != null)
                {
                    string str = defValue;
                    object obj = registrykey.GetValue(rValFrequence);
                    if (obj != null)
                        str = obj.ToString();
                    else
                        registrykey.SetValue(rValFrequence, defValue);
                    registrykey.Close();
                    if (str != string.Empty)
                        return str;
                    return defValue;
                }
                return defValue;
            }
            set
            {
                RegistryKey registrykey = Registry.CurrentUser.CreateSubKey(rKey);
                if (registrykey != null)
                {
                    registrykey.SetValue(rValFrequence, value);
                    registrykey.Close();
                }
            }
        }

        /// <summary>
        /// Time of the last update check, in ticks
        /// </summary>
        private string LastRun
        {
            get
            {
                RegistryKey registrykey = Registry.CurrentUser.CreateSubKey(rKey);
                long ticks = 0;
                // The default is "0" ticks. It is stored on first read, which makes the next
                // scheduled check run at once.
                string defValue = ticks.ToString();
                if (registrykey != null)
                {
                    string value = defValue;
                    try
                    {
                        object obj = registrykey.GetValue(rValLastRun);
                        if (obj != null)
                            value = obj.ToString();
                        else
                            registrykey.SetValue(rValLastRun, defValue);
                    }
                    catch { }
                    registrykey.Close();
                    if (value != string.Empty)
                        return value;
                    return defValue;
                }
                return defValue;
            }
            set
            {
                RegistryKey registrykey = Registry.CurrentUser.CreateSubKey(rKey);
                if (registrykey != null)
                {
                    registrykey.SetValue(rValLastRun, value);
                    registrykey.Close();
                }
            }
        }

        // Member variables
        private WebUpdaterState m_State =
            Global.GetValue("s") != null ? WebUpdaterState.ST_CHECK_UPDATE_SILENCE : WebUpdaterState.ST_INTRO;

        private string stateMessage_ = Translator.Global.Localize("WIZARD_DONE");
        /// <summary>
        /// Replaced by the parser's result in GetParseFileAndUpdate.
        /// </summary>
        private UpdateData m_UpdateData = new UpdateData();
    }

}
