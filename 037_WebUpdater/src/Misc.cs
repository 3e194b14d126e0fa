using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Windows;
using WELTETIX.Translation;
using Microsoft.Win32;

namespace WebUpdater
{
	/// <summary>
	/// State codes for the WebUpdate wizard
	/// </summary>
	public enum WebUpdaterState
	{
		ST_GET_UPDATES = 0,
		ST_EXIT = 1,
		ST_CHECK_UPDATE_SILENCE = 2,
		ST_COMPLETED = 3,
		ST_INSTALL = 4,
		ST_COMPLETED_WITHOUT_INFO = 5,
		ST_ERROR = 6,
		ST_INTRO = 7,
		NO_UPDATES = 8
	};

	/// <summary>
	/// Possible states for any given update
	/// </summary>
	public enum UpdateStates
	{
		STATUS_UNKNOWN = 0,
		STATUS_IGNORED = 2,
		STATUS_HIDDEN = 3,
		STATUS_DOWNLOADED = 4,
		STATUS_INSTALLED = 5
	}

	/// <summary>
	/// Error codes used in the error pages
	/// </summary>
	public enum ErrorCodes
	{
		ERR_NOERROR = 0,
		/// <summary>
		/// Alias for ERR_NOERROR, so both names compare equal to 0.
		/// </summary>
		NoError = ERR_NOERROR,
		ERR_NOT_CONNECTED = 1,
		ERR_FILE_NOT_FOUND = 2,
		ERR_DISC_FULL = 3
	}

	/// <summary>
	/// Class with global helper methods and properties
	/// </summary>
	internal class Global
	{
		/// <summary>
		/// Key used in the command line to indicate that the update file to check
		/// is already known. So don't do a UpdateInfo request to the UpdateService,
		/// just check the file.
		/// </summary>
		public const string FileName = "f";

		/// <summary>
		/// Key used in the command line to forcibly check for updates. Even if 
		/// the last check was less than 24 hours ago.
		/// </summary>
		public const string ForceCheck = "c";

		/// <summary>
		/// Key used in the command line to state the geographical location of
		/// the caller.
		/// </summary>
		public const string GeoId = "geoid";

		/// <summary>
		/// Key used in the command line to state the hardware device the 
		/// request is originating from.
		/// </summary>
		public const string Hardware = "hw";

		/// <summary>
		/// Key used in the command line to state the language in which the
		/// initial request will show.
		/// </summary>
		public const string Language = "language";

		/// <summary>
		/// Key used in the command line to state the operating system version
		/// In the form "NT4|W2k|XP|W2K3|Vista"
		/// </summary>
		public const string OsVersion = "os";

		/// <summary>
		/// Key used in the command line to state the software product the request
		/// is about.
		/// </summary>
		public const string Product = "p";

		/// <summary>
		/// Key used in the command line to state that the program must run
		/// from system startup silently in the background. Yes, even system
		/// startup must not be disturbed.....
		/// </summary>
		public const string SilentUpdate = "s";

		/// <summary>
		/// Key used in the command line to put the program in a test mode.
		/// </summary>
		public const string TestMode = "test";

		/// <summary>
		/// Key used in the command line to request a specific version
		/// </summary>
		public const string UpdateVersion = "u";

		/// <summary>
		/// Key used in the command line to state from which url the 
		/// software flow is originating from. So later on we are
		/// able to find out where we should show the user the result
		/// of his inaction....
		/// </summary>
		public const string Url = "url";


		/// <summary>
		/// Registry key to store program specific settings in.
		/// </summary>
		public const string WebUpdaterKey = @"Software\WELTETIX Systems\WebUpdater";

		/// <summary>
		/// The root registry path for where all hardware and software drivers
		/// store their settings
		/// </summary>
		public const string RegistryPath = @"Software\WELTETIX Systems\";

		/// <summary>
		/// Default installation path where all hardware and software drivers
		/// should store their files in.
		/// </summary>
		public const string InstallPath = @"WELTETIX Systems\";

		/// <summary>
		/// Holds all values specified on the command line
		/// </summary>
		static private NameValueCollection s_Values = new NameValueCollection();

		/// <summary>
		/// Wininet call used by the IsConnectedToInternet property.
		/// </summary>
		[DllImport("wininet.dll")]
		private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

		/// <summary>
		/// Reads the test mode flag from the registry
		/// </summary>
		static Global()
		{
			// CreateSubKey opens the key or creates it on first run, so reading here also seeds
			// the settings key.
			RegistryKey key = Registry.CurrentUser.CreateSubKey(WebUpdaterKey);
			if (key == null)
				return;

			// A missing value is written back as 0 so the setting exists in the registry, and only
			// a non-zero DWORD turns test mode on.
			object val = key.GetValue(TestMode);
			// Test mode is signalled by the presence of the entry, so callers should compare
			// GetValue(TestMode) against null, never test its contents.
			if (val == null)
				key.SetValue(TestMode, 0, RegistryValueKind.DWord);
			else if (val is int && (int)val != 0)
				s_Values.Add(TestMode, String.Empty); // Might be used in future versions in a later time so used as a flag here
		}
		/// <summary>
		/// Get all values from the value store for the given name
		/// </summary>
		/// <param name="name">Name of the parameter we are looking for</param>
		static public string[] GetValues(string name)
		{
			// NameValueCollection returns null for an absent name. The OS version is the only name
			// filled in on first request; all other absent names stay null.
			string[] values = s_Values.GetValues(name);
			if ((values == null) && (name == OsVersion))
				return InitOsVersion();
			return values;
		}
		/// <summary>
		/// If there are multiple entries get only the first in the list or the entry without a value
		/// </summary>
		/// <param name="name">Name of the parameter</param>
		static public string GetValue(string name)
		{
			string[] values = GetValues(name);
			if (values == null)
				return null;
			// A name added more than once keeps all its values in insertion order, and only the
			// first is returned.
			return values[0];
		}
		/// <summary>
		/// Stores a new name/value combination
		/// </summary>
		static public void AddValue(string name, string val)
		{
			s_Values.Add(name, val);
		}

		/// <summary>
		/// Property used to check if the system is connected to the internet or not.
		/// </summary>
		/// <returns>Connected to Internet</returns>
		static public WebUpdaterState IsConnectedToInternet
		{
			get
			{
				int Desc;
				// A backslash separator is taken to mean Windows, where wininet is called. Other
				// platforms fall back to the .NET network check.
				bool Status = System.IO.Path.DirectorySeparatorChar == '\\' ? InternetGetConnectedState(out Desc, 0) : System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
				if (Status == true)
				{
					return WebUpdaterState.ST_INTRO;
				}
				else if (GetValue(SilentUpdate) != null)
				{
					return WebUpdaterState.ST_EXIT;
				}
				else
				{
					string text = Translator.Global.Localize("ERR_NOT_CONNECTED");
					string caption = Translator.Global.Localize("WIZARD_TITLE") + " " +
						Translator.Global.Localize("ERROR");

					MessageBox.Show(text, caption);

					return WebUpdaterState.ST_ERROR;
				}
			}
		}

		static string[] InitOsVersion()
		{
			string osVer = "???";
			Version ver = Environment.OSVersion.Version;
			switch (ver.Major)
			{
				case 4:
					osVer = "NT4";
					break;
				case 5:
					// Every 5.x version other than 5.0 and 5.1 maps to "W2K3", and every 6.x
					// version maps to "Vista", so 6.1 also yields "Vista".
					osVer = ((ver.Minor == 0) ? "W2K" : ((ver.Minor == 1) ?  "XP" : "W2K3"));
					break;
				case 6:
					osVer = "Vista";
					break;
			}
			bool wow64 = WELTETIX.Misc.Windows.OSVersion.IsRunningAsWow64Process;
			// Caches the result so later lookups skip detection. Windows XP in a 32-bit process
			// gives "XP_32", and a major version not listed above gives "???_32" or "???_64".
			s_Values.Add(OsVersion, String.Format("{0}_{1}", osVer, wow64 ? 64 : 32));
			return s_Values.GetValues(OsVersion);
		}
	}
}
