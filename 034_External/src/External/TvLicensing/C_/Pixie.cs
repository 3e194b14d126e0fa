/*
 * Wraps a native licensing library that is loaded at run time and exposes its one text-based entry
 * point. The constructor loads the library from InstallPath.PixieDll and binds its PixieCommandA
 * export to a delegate. PixieCommand then forwards a command name, a parameter string and an
 * output buffer to that delegate, and the finalizer releases the library. The public string
 * constants supply the command names, parameter names, parameter values and value names that
 * callers build those strings from. The enums give numeric forms of the same choices and of the
 * status codes returned.
 */
using WELTETIX.Misc.IO;
using WELTETIX.QUASL;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace WELTETIX
{
	/// <summary>
	/// Each instance calls LoadLibrary itself and so holds its own reference on the native module.
	/// That reference is released only when the instance is finalized.
	/// </summary>
	public class Pixie
	{
		#region Constructors

		/// <summary>
		/// No exception escapes to the caller: anything thrown while loading or binding is passed
		/// as text to PTrace.DERR. If the library fails to load or lacks the export, m_Proc stays
		/// null, and PixieCommand then reports ErrorNotInitialized (46).
		/// </summary>
		public Pixie()
		{
			try
			{
				m_hDll = LoadLibrary(InstallPath.PixieDll);
				if (m_hDll != IntPtr.Zero)
				{
					// The export is looked up by its exact A-suffixed name, which matches the ANSI
					// string marshalling that PixieCommandProc uses by default.
					IntPtr ptr = GetProcAddress(m_hDll, "PixieCommandA");
					// A zero address is not wrapped, because GetDelegateForFunctionPointer rejects
					// IntPtr.Zero. The resulting delegate is valid only while m_hDll remains
					// loaded.
					if (ptr != IntPtr.Zero)
						m_Proc = (PixieCommandProc)Marshal.GetDelegateForFunctionPointer(ptr, typeof(PixieCommandProc));
				}
			}
			catch (Exception err)
			{
                PTrace.DERR(err.ToString());
			}
		}

        /// <summary>
        /// With no CharSet given, the name is marshalled as ANSI and the runtime also probes the
        /// A-suffixed export, so this binds to the ANSI loader.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string name);
        
        /// <summary>
        /// Unlike the other two imports, this one is public. The export name is marshalled as ANSI,
        /// the only form GetProcAddress accepts.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        public static extern IntPtr GetProcAddress(IntPtr handle, string name);

        [DllImport("kernel32", EntryPoint = "FreeLibrary")]
        private static extern int FreeLibrary(IntPtr handle);

		/// <summary>
		/// Runs only when the garbage collector finalizes the instance, so the library stays loaded
		/// until then. A zero handle means loading failed and there is nothing to free.
		/// </summary>
		~Pixie()
		{
			if (m_hDll != IntPtr.Zero)
				FreeLibrary(m_hDll);
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Returns the native status as an int; compare it against ResultCodes by casting, for
		/// example 46 for ErrorNotInitialized when binding failed. A null result is replaced by a
		/// local buffer with capacity 255, so the native side still gets writable memory. Whatever
		/// is written there does not reach the caller, though, so pass your own StringBuilder to
		/// read any output.
		/// </summary>
		public int PixieCommand(string command, string param, StringBuilder result)
		{
			if (m_Proc == null)
				return (int)ResultCodes.ErrorNotInitialized;

			if (result == null)
				result = new StringBuilder(255);

			// command and param are marshalled as ANSI strings, and the StringBuilder is passed as
			// a buffer that the native code fills in place.
			return m_Proc(command, param, result);
		}

		/// <summary>
		/// Looks up the culture's Windows three-letter language name and falls back to ENU for any
		/// name not in the table. For example, PLK yields POL, and ENG, which is not a key, yields
		/// ENU. A null culture throws NullReferenceException when ThreeLetterWindowsLanguageName is
		/// read.
		/// </summary>
		public string GetLanguageId(CultureInfo cult)
		{
			if (m_Languages == null)
			{
				// Built once on the first call and reused by later calls on the same instance.
				m_Languages = new Dictionary<string, string>();
				#region Add Languages to dictionary
				m_Languages["CHS"] = "CHS";
				m_Languages["CHT"] = "CHT";
				m_Languages["CSY"] = "CSY";
				m_Languages["DAN"] = "DAN";
				m_Languages["DEU"] = "DEU";
				m_Languages["ELL"] = "ELL";
				m_Languages["ENU"] = "ENU";
				m_Languages["ESP"] = "ESP";
				m_Languages["FIN"] = "FIN";
				m_Languages["FRA"] = "FRA";
				m_Languages["HUN"] = "HUN";
				m_Languages["ITA"] = "ITA";
				m_Languages["JPN"] = "JPN";
				m_Languages["KOR"] = "KOR";
				m_Languages["NLD"] = "NLD";
				// From here on each key maps to a different code (NOR, PLK, PTB, ROM, TRK). The
				// entries above map to themselves.
				m_Languages["NOR"] = "NON";
				m_Languages["PLK"] = "POL";
				m_Languages["PTB"] = "PTG";
				m_Languages["ROM"] = "RON";
				m_Languages["RUS"] = "RUS";
				m_Languages["SVE"] = "SVE";
				m_Languages["TRK"] = "TUR";
				#endregion
			}

			string lang = cult.ThreeLetterWindowsLanguageName;
			// The default string comparer is case-sensitive, so lookups rely on
			// ThreeLetterWindowsLanguageName returning upper-case names such as DEU.
			if (m_Languages.ContainsKey(lang))
				return m_Languages[lang];
			else
				return "ENU";
		}
		#endregion

		#region DLL delegate declaration

		/// <summary>
		/// Must match the export's native signature: cdecl, two input strings and one output
		/// buffer, returning an int status. A different calling convention or different parameter
		/// types would break the call.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int PixieCommandProc(string command, string param, StringBuilder result);

		#endregion

		#region Parameter and command constants
		/* ********* Parameter Constants ********* */
		public static string PRM_PRODUCTID = "product_id"; // String
		/// <summary>
		/// Takes a language code such as the one GetLanguageId returns.
		/// </summary>
		public static string PRM_LANGUAGEID = "language_id"; // String
		/* REGDATAENTRY */
		public static string PRM_PRODNAME = "prodname";		// String
		/// <summary>
		/// CMD_ strings go in the command argument of PixieCommand. The PRM_ names marked with a
		/// command in the surrounding block comments belong in that command's param string.
		/// </summary>
		public static string CMD_REGDATAENTRY = "REGDATAENTRY";
		/* REGDATAENTRY */
		public static string PRM_NONAME = "noname";		// String, Bool
        /* REGDATAENTRY */
		public static string PRM_NOEMAIL = "noemail";		// String, Bool

		/* REGDATAENTRY */
		public static string PRM_NOCOUNTRY = "nocountry";	// String, Bool

		/* REGDATAENTRY */
		public static string PRM_NOSERIAL = "noserial";	// String, Bool

        /* REGDATAENTRY */
		public static string PRM_NOOPTIN = "nooptin";		// String, Bool

        /* REGDATAENTRY */
		public static string PRM_REGISTERPAGES = "registerpages";	// String, UInt32

        /* REGDATAENTRY */
		public static string PRM_REMINDDAYS = "reminddays";	// String, UInt32

        /* REGDATAENTRY */
		public static string PRM_SSPROJECTID = "ssprojectid";	// String, UInt32

		/* REGDATAENTRY */
		public static string PRM_SSSTOREIT = "ssstoreit";	// String, Bool
        /* REGDATAENTRY */
		public static string PRM_SSALTPROJECTIDS = "altprojectids";	// String, UInt32

		/* REGDATAENTRY */
		public static string PRM_VOBPROJECTID = "ssprojectid";	// String, UInt32

        /* REGDATAENTRY */
		public static string PRM_VOBSTOREIT = "ssstoreit";	// String, Bool
        /* STOREDATAENTRY */
		public static string CMD_STOREDATAENTRY = "STOREDATAENTRY"; // Void

		public static string PRM_FIRSTNAME = "firstname";
		public static string PRM_LASTNAME = "lastname";
		public static string PRM_EMAIL = "email";
		public static string PRM_COUNTRYID = "country_id";
		public static string PRM_SERIAL = "serial";
		/// <summary>
		/// Even boolean and numeric parameters are declared as text, like every other constant
		/// here.
		/// </summary>
		public static string PRM_OPTIN = "optin"; // Bool
        /* REGISTER */
		public static string PRM_MEMBERID = "member_id";

		/* REGISTER */
		public static string CMD_REGISTER = "REGISTER";	// URL [regid, success]
        /* REGISTER */
		public static string PRM_FORCE = "force"; // Bool

        /* LINK */
		public static string CMD_LINK = "LINK";	// URL [url, success]

		public static string PRM_URL = "url";
		public static string PRMVAL_SUPPORT = "support";
		public static string PRMVAL_WEBBOARD = "webboard";
		public static string PRMVAL_PRODUCT = "product";
		public static string PRMVAL_INSTANT = "instant";

		/// <summary>
		/// Its isregistered parameter takes PRMVAL_NOTREGISTERED or PRMVAL_REGISTERED, which are
		/// the strings 0 and 1.
		/// </summary>
		public static string CMD_SETREGISTERED = "SETREGISTERED";		// (isregistered)

		public static string PRM_ISREGISTERED = "isregistered";
		public static string PRMVAL_NOTREGISTERED = "0";
		public static string PRMVAL_REGISTERED = "1";
		/* ADDFEATURE */
		public static string PRM_FEATUREID = "feature_id";	// String (product specific)
		/* ADDFEATURE */
		public static string PRM_FEATURENAME = "featurename";	// String (product specific)

		public static string PRM_FEATUREALIAS = "alias"; // String, Optional alternate name

		/// <summary>
		/// PRMVAL_FULL/PRMVAL_DEMO and PRMVAL_PERMANENT/PRMVAL_DAYS below are the text forms of
		/// LicenseTypes and ExpireTypes members 0 and 1. The Any member (2) of those enums has no
		/// PRMVAL string.
		/// </summary>
		public static string CMD_ADDFEATURE = "ADDFEATURE";	// (licensetype, expiretype, expirevalue, key)

		public static string PRM_LICENSETYPE = "licensetype";	// Int (0=full, 1=demo)
		public static string PRMVAL_FULL = "0";
		public static string PRMVAL_DEMO = "1";
		/* ADDFEATURE */
		public static string PRM_EXPIRETYPE = "expiretype";	// Int (0=permanent, 1=days)
		/* ADDFEATURE */
		public static string PRMVAL_PERMANENT = "0";
		public static string PRMVAL_DAYS = "1";
		/* ADDFEATURE */
		public static string PRM_EXPIREVALUE = "expirevalue";
		/* ADDFEATURE */
		public static string PRM_KEY = "key";

		/// <summary>
		/// PRMVAL_APP and PRMVAL_DECRYPT are the text forms of UnlockTypes.App and
		/// UnlockTypes.Decrypt.
		/// </summary>
		public static string CMD_ADDITEM = "ADDITEM";	// (itemid, unlocktype, diskname, from, to)

		public static string PRM_ITEMID = "itemid";
		public static string PRM_UNLOCKTYPE = "unlocktype";
		public static string PRMVAL_APP = "0";
		public static string PRMVAL_DECRYPT = "1";
		/* ADDITEM */
		public static string PRM_DISKNAME = "diskname";
		/* ADDITEM */
		public static string PRM_FROM = "from";
		/* ADDITEM */
		public static string PRM_TO = "to";
		/* ADDITEM */
		public static string PRM_MOREFEATURES = "morefeatures";

		public static string CMD_ADDFILEITEMS = "ADDFILEITEMS";	// Item ID list

		/* CMD_ADDFILEITEMS */
		public static string PRM_FILENAME = "filename";
		/* CMD_ADDFILEITEMS */
		public static string PRM_DEFAULTFROMPATH = "defaultfrom";
		/* CMD_ADDFILEITEMS */
		public static string PRM_DEFAULTTOPATH = "defaultto";
		/* CMD_ADDFILEITEMS */
		public static string PRM_DEFAULTDISKNAME = "defaultdiskname";

		public static string CMD_FILECOMMANDS = "FILECOMMANDS";	// (filename)

		public static string CMD_CHECKFEATURE = "CHECKFEATURE";	
		/* UNLOCK */
		public static string PRM_UNLOCKUI = "unlockui";	// yes/no

		public static string CMD_UNLOCKUI = "UNLOCK";	// string feature name | featureid
		/* UNLOCK */
		public static string PRM_FREEFEATURE = "freefeature";	// yes/no
		/* UNLOCK */
		public static string PRM_PHONE = "phone";
		/* UNLOCK */
		public static string PRM_SILENT = "silent";	// "yes"/"no"

		public static string CMD_KEYENTRY = "KEYENTRY";	// void

		public static string CMD_ADDKEY = "ADDKEY";	// Add key from string

		/// <summary>
		/// Value names passed in PRM_VALUENAME are the four-character GV_ codes below, grouped by
		/// first letter into user, product, feature, item and system values.
		/// </summary>
		public static string CMD_GETVALUE = "GETVALUE";
		    /* GETVALUE */
		public static string PRM_VALUENAME = "valname";
		/* ********* Value names ********* */

        public static string GV_USER_FIRSTNAME = "UFNM";    // String
        public static string GV_USER_LASTNAME = "ULNM";     // String
        public static string GV_USER_COUNTRYID = "UCNT";    // ULONG
        public static string GV_USER_REGIONCODE = "URGN";   // String
        public static string GV_USER_EMAIL = "UEML";        // String
        public static string GV_USER_OPTOUT = "UOPT";       // UINT32 0/1
        public static string GV_USER_MEMBERID = "UMID";     // Hex string
        public static string GV_PROD_NAME = "PNAM";         // String
        public static string GV_PROD_SERIAL = "PSRL";       // String
        public static string GV_PROD_SERIAL_SUBTYPE = "PSSB";// String - subtype validated against serial (if set)
        public static string GV_PROD_REMINDDAYS = "PRMD";   // ULONG
        public static string GV_PROD_REGISTERED = "PREG";   // UINT32 0/1
        public static string GV_PROD_LANGUAGE = "PLNG";     // String
        public static string GV_PROD_SERMPEG2 = "PSM2";     // String - Legacy MPEG2 Serial Number
        public static string GV_PROD_SERMPEG4 = "PSM4";     // String - Legacy MPEG4 Serial Number
        public static string GV_PROD_SERDOLBYDEC = "PSDD";  // String - Legacy Dolby Decoder Serial Number
        public static string GV_PROD_SERDOLBYENC = "PSDE";  // String - Legacy Dolby Encoder Serial Number
        public static string GV_PROD_SERDOLBY2DEC = "PS2D"; // String - Legacy Dolby 2 Channel Decoder Serial Number
        public static string GV_PROD_SERDOLBY2ENC = "PS2E"; // String - Legacy Dolby 2 Channel Encoder Serial Number
        public static string GV_PROD_SERDOLBY5DEC = "PS5D"; // String - Legacy Dolby 5.1 Channel Decoder Serial Number
        public static string GV_PROD_SERDOLBY5ENC = "PS5E"; // String - Legacy Dolby 5.1 Channel Encoder Serial Number
        public static string GV_PROD_SERMP3 = "PSM3";       // String - Legacy MP3 Serial Number
        public static string GV_PROD_SERMPEG4FULL = "PSF4"; // String - Legacy Full MPEG4 Serial Number
        public static string GV_PROD_SERDIVX = "PSDX";      // String - Legacy DivX Serial Number
        public static string GV_PROD_SERAAC = "PSAC";       // String - Legacy AAC Serial Number
        public static string GV_PROD_SERH264 = "PSH2";      // String - Legacy H.264 Serial Number
        public static string GV_PROD_SEREAC3 = "PSEA";      // String - Legacy Dolby EAC3 Serial Number

        public static string GV_FEAT_NAME = "FNAM";         // String
        public static string GV_FEAT_LICENSETYPE = "FLTP";  // INT32 0=Full,1=Expires,2=Expired,3=Demo,4=DemoExpires,5=Error
        public static string GV_FEAT_EXPIRETYPE = "FETP";   // INT32 0=Permanent,1=Days
        public static string GV_FEAT_EXPIREVALUE = "FEVL";  // INT32 Expire Value
        public static string GV_FEAT_EXPIREREMAIN = "FERM"; // INT32 Expire Remaining Time (in seconds)
        public static string GV_FEAT_KEY = "FKEY";          // String

        public static string GV_ITEM_UNLOCKTYPE = "IUNT";   // INT32 0=Application,1=Decrypt
        public static string GV_ITEM_DISKNAME = "IDNM";     // String
        public static string GV_ITEM_FROMFILE = "IFRF";     // String
        public static string GV_ITEM_TOFILE = "ITOF";       // String
        public static string GV_ITEM_FEATUREID = "IFET";    // String = IFT0|IFT1|IFT2|IFT3 in value order
        public static string GV_ITEM_FEATUREID0 = "IFT0";   // String
        public static string GV_ITEM_FEATUREID1 = "IFT1";   // String
        public static string GV_ITEM_FEATUREID2 = "IFT2";   // String
        public static string GV_ITEM_FEATUREID3 = "IFT3";   // String

        public static string GV_SYSTEM_CHALLENGEKEY = "SCHK"; // String


		/* ********* Display Commands ********* */

		public static string CMD_DELUSER = "DELUSER"; // Delete user information.
		public static string CMD_DELPRODUCT = "DELPRODUCT";
		public static string CMD_DELFEATURE = "DELFEATURE";
		public static string CMD_DELITEMS = "DELITEMS";
		public static string CMD_DEBUGDISPLAY = "DEBUGDISPLAY";
		public static string CMD_KEYDISPLAY = "KEYDISPLAY" ;

		/// <summary>
		/// Any (2) falls outside the 0 and 1 that the expiretype parameter and GV_FEAT_EXPIRETYPE
		/// list.
		/// </summary>
		public enum ExpireTypes : int
		{
			Permanent = 0,
			Days = 1,
			Any = 2
		}

		/// <summary>
		/// This is the type of FeatureInfo.FeatureId. MPEG4H264 shares H264's value 100203, so the
		/// two compare equal, and converting that value to text may give either name.
		/// </summary>
		public enum FeatureIDs : int
		{
            AAC = 100275,
            DivX = 100276,
            Dolby2 = 100105,
            Dolby2Decoder = 100154,
            Dolby51 = 100106,
            DolbyDownmix = 100132,
            EAC3 = 100274,
            H264 = 100203,
            MP3 = 100104,
            MPEG2 = 999999,
            MPEG4 = 100109,
            MPEG4H264 = H264,
            DistanTV = 100430,
            DistanTV_Mobile = 100440,
            DistanTV_Premium = 100450,
            MMOfull = 100213,
            VideoSpin = 30110,
            PremiumEPG = 100431,
		}

		public enum KeyTypes : int
		{
			Initial = 0,
			Server = 1,
			Any = 2
		}

		public enum LicenseTypes : int
		{
			Full = 0,
			Demo = 1,
			Any = 2
		}

		public enum ProductIDs : int
		{
            InstantPhotoAlbum = 1432,
			WELTETIX = 6,
            WELTETIX_USB2 = 2123,
			ShowCenter = 1481,
			MediaCenter2 = 22005,
			MediaCenter3_Full = 22008,
			MediaCenter3_SE = 22009,
			MediaCenter4 = 40005,
			TVCenter4 = 40006,
			TVCenter5_Demo = 40010,
			TVCenter5_LE = 40020,
			TVCenter5_SE = 40030,
			TVCenter5_Full = 40040,
			TVCenter5_Ultimate = 40050,
			TVCenter_DistanTvMobile = 40060,
			TVCenter_DistanTvPremium = 40070,
			TVCenter_DistanTvMobile_FA = 40062,
			TVCenter_DistanTvPremium_FA = 40072,
			MobileMediaConverter = 45001,
			MobileMediaOrganizer = 45002

		}

		/// <summary>
		/// Declared as long although PixieCommand returns int, so values must be cast before
		/// comparing. Several names share a value: Good and FullPermanent are both 0, and the
		/// aliases in the last two lines reuse earlier members, e.g. Remind is 1 and
		/// RegistrationFailed is 50. A switch therefore cannot list two such names as separate
		/// cases.
		/// </summary>
		public enum ResultCodes : long
		{
			Good = 0,
			FullPermanent = 0,
			FullExpires = 1,
			FullExpired = 2,
			DemoPermanent = 3,
			DemoExpires = 4,
			DemoExpired = 5,
			/// <summary>
			/// Every member from ErrorBase (16) upward has an Error name; values 0 to 5 and GoodEOF
			/// (10) do not. The numbers 41 and 49 have no name at all.
			/// </summary>
			GoodEOF = 10,
			ErrorBase = 16,
			ErrorNoCrypt = 17,
			ErrorCreate = 18,
			ErrorWrite = 19,
			ErrorOpen = 20,
			ErrorRead = 21,
			ErrorBadData = 22,
			ErrorMode = 23,
			ErrorMemory = 24,
			ErrorBadChecksum = 25,
			ErrorUnknown = 26,
			ErrorBadProduct = 27,
			ErrorBadParameters = 28,
			ErrorNoProductID = 29,
			ErrorFeatureNotFound = 30,
			ErrorNoItemID = 31,
			ErrorItemNotFound = 32,
			ErrorNoFeatureID = 33,
			ErrorNoFileName = 34,
			ErrorKeyNotValid = 35,
			ErrorKeyNotServer = 36,
			ErrorBadCommand = 37,
			ErrorUserCancel = 38,
			ErrorBadSerial = 39,
			ErrorLimitedUser = 40,
			ErrorNoInternet = 42,
			ErrorCreateProcess = 43,
			ErrorAccessDenied = 44,
			ErrorFileNotFound = 45,
			ErrorNotInitialized = 46,
			ErrorNoDataKey = 47,
			ErrorNoDataString = 48,
			ErrorNotRegistered = 50,
			Remind = FullExpires, Expired = FullExpired, RemindExpired = DemoPermanent, Demo = DemoExpires,
			UndefinedError = ErrorUnknown, AddFeatureFailure = ErrorFeatureNotFound, RegistrationFailed = ErrorNotRegistered
		}

		public enum UnlockTypes : int
		{
			App = 0,
			Decrypt = 1
		}

		#endregion

		#region Private fields
		/// <summary>
		/// Zero until LoadLibrary succeeds; the finalizer checks it before freeing.
		/// </summary>
		private IntPtr m_hDll = IntPtr.Zero;
		/// <summary>
		/// Null whenever binding failed; this is the only check PixieCommand makes before calling.
		/// </summary>
		private PixieCommandProc m_Proc;
		/// <summary>
		/// Created on the first call to GetLanguageId.
		/// </summary>
		private Dictionary<string, string> m_Languages;
		#endregion
	}
}
