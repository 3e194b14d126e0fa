/*
 * Manages per-feature licences through a Pixie instance, where each query or change is a Pixie
 * command with a comma-separated "name=value" parameter string and a result of 0 counts as
 * success. Initialize runs once: it migrates old product serials, records which known products
 * have a serial, builds a table of nine licensable features, writes or repairs each feature's
 * licence, and keeps linked codecs in step. Registration, key entry, activation and update
 * installation run as SimpleThreadJob jobs whose Finished handlers refresh licences and raise
 * events. Codec patches are downloaded, counted in m_iActiveDownloads, and applied together by
 * Windows Installer.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.IO;
using WELTETIX.QUASL;
using WELTETIX.Translation;
using WELTETIX.TV;
using Microsoft.Deployment.WindowsInstaller;
using System.Diagnostics;
using WELTETIX.Misc.Media;

namespace WELTETIX.TV.Licensing
{
    public class LicensingManager : ILicensing, INotifyPropertyChanged
    {
        // app setting "UpdateServer" (host or host:port) stands for both servers, e.g. a stand-in on this machine
        private static readonly string updateServer = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"];
        /// <summary>
        /// Without the UpdateServer setting, both hosts fall back to fixed defaults. With the
        /// setting, its value, which may carry a port such as "host:8080", is used verbatim for the
        /// patch URL, the profile URL and the connection check.
        /// </summary>
        private static readonly string updateServerHost = updateServer ?? "www.update-server.example";
        private static readonly string patchFilesBaseUrl = "http://" + updateServerHost + "/Portals/updates/WebUpdaterFiles/";
        private static readonly string registerProfileUrl = "http://" + (updateServer ?? "registration.update-server.example") + "/updateprofile.aspx";

        /// <summary>
        /// InstallFeatures and SpecialFeatureTreatment read any CMD_CHECKFEATURE result above 10 as
        /// a reason to write a new licence entry. OnEnterActivationKeysFinished accepts 10 itself
        /// as a status code.
        /// </summary>
        private const int LastStatusResultCode = 10;
        /// <summary>
        /// DoDownloadPatch returns this when it gets an empty patch file name, and its callers
        /// ignore that return value.
        /// </summary>
        private const int NoPatchFileResultCode = 16;

        /// <summary>
        /// Only GetActivationType compares these product IDs against m_ProductIds, and only for the
        /// DISTANTV and DISTANTV_MOBILE features.
        /// </summary>
        private const int DistanTvClassicProductId = 40050;
        private const int DistanTvMobileProductId = 40060;
        private const int DistanTvMobileTrialProductId = 40062;
        private const int DistanTvPremiumProductId = 40070;
        private const int DistanTvPremiumTrialProductId = 40072;

        /// <summary>
        /// Created on the first read of Global. The constructor is private, so Global is the only
        /// way to obtain an instance.
        /// </summary>
        private static ILicensing s_Global;
        /// <summary>
        /// Initialize sets this, and null means initialisation has not run yet. The licence queries
        /// dereference it, so Initialize must run before them.
        /// </summary>
        private Pixie m_Pixie;
        /// <summary>
        /// Holds the products that have a serial, in the order SetupProductIds checks them. Element
        /// 0 is the product used for registration, profile update and key entry.
        /// </summary>
        private List<int> m_ProductIds;
        /// <summary>
        /// SetupFeatureInfos fills this with nine features. Lookups for any other Features value,
        /// such as HDTV, fall back to not-activated results.
        /// </summary>
        private Dictionary<Features, FeatureInfo> m_FeatureInfos;
        /// <summary>
        /// Holds the feature of the activation in progress so OnActivateFinished can read it. The
        /// CanActivate gate in Activate keeps this to one activation at a time.
        /// </summary>
        private Features m_ActiveFeature;
        /// <summary>
        /// Counts patch downloads started by DoDownloadPatch and not yet reported back to
        /// OnDownloadDone. DoInstallAvailableUpdates waits for it to reach zero.
        /// </summary>
        private int m_iActiveDownloads;
        /// <summary>
        /// The most recent update job: OnInstallUpdatesFinished clears it and Terminate aborts it.
        /// </summary>
        private SimpleThreadJob<string> m_UpdateJob;
        private bool m_CanActivate = true;
        private HttpDownload httpDownload = new HttpDownload();
        /// <summary>
        /// Features whose patch file has been queued for download. DoInstallAvailableUpdates
        /// applies their patches and then clears the list.
        /// </summary>
        private List<Features> m_PatchList = new List<Features>();

        public static ILicensing Global
        {
            get
            {
                if (s_Global == null)
                {
                    s_Global = new LicensingManager();
                }
                return s_Global;
            }
        }

        private LicensingManager()
        {
        }

        /// <summary>
        /// Only the update job is aborted; register, activation and other jobs are left to finish.
        /// </summary>
        public void Terminate(WELTETIX.TV.IInitializationData config)
        {
            if (m_UpdateJob != null)
            {
                m_UpdateJob.Abort();
            }
        }

        public void Initialize(IInitializationData config)
        {
            // A second Initialize call returns here, so the setup sequence below runs once per
            // instance.
            if (m_Pixie != null)
            {
                return;
            }
            
            m_Pixie = new Pixie();

            // The order matters. Serials are exchanged before SetupProductIds scans, so migrated
            // products are found; the feature table must exist before InstallFeatures; and
            // HandleLinkedFeatures sees the licences InstallFeatures has just written.
            ExchangeSerialNumbers();
            SetupProductIds();
            SetupFeatureInfos();
            InstallFeatures();
            HandleLinkedFeatures();
        }

        public bool IsRegistered
        {
            get
            {
                // The first product whose registered value can be read decides the result: "1"
                // means registered and anything else means not. With no readable product the
                // result is false.
                foreach (int productId in m_ProductIds)
                {
                    StringBuilder sbResult = new StringBuilder(255);
                    string paramExt = string.Format("{0}={1},{2}={3}",
                        Pixie.PRM_PRODUCTID, productId,
                        Pixie.PRM_VALUENAME, Pixie.GV_PROD_REGISTERED);
                    int result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
                    if (result == 0)
                    {
                        return (sbResult.ToString() == "1");
                    }
                }
                return false;
            }
        }

        public RegisteredData RegisteredData
        {
            get
            {
                // Each value is read separately, and a field whose read fails keeps its default.
                // The same StringBuilder is passed to every command.
                RegisteredData data = new RegisteredData();
                StringBuilder sbResult = new StringBuilder(255);
                
                string paramExt = string.Format("{0}={1}", Pixie.PRM_VALUENAME, Pixie.GV_USER_FIRSTNAME);
                int result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
                if (result == 0)
                {
                    data.FirstName = sbResult.ToString();
                }

                paramExt = string.Format("{0}={1}", Pixie.PRM_VALUENAME, Pixie.GV_USER_LASTNAME);
                result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
                if (result == 0)
                {
                    data.LastName = sbResult.ToString();
                }

                paramExt = string.Format("{0}={1}", Pixie.PRM_VALUENAME, Pixie.GV_USER_EMAIL);
                result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
                if (result == 0)
                {
                    data.Email = sbResult.ToString();
                }

                paramExt = string.Format("{0}={1}", Pixie.PRM_VALUENAME, Pixie.GV_USER_REGIONCODE);
                result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
                if (result == 0)
                {
                    data.RegionCode = sbResult.ToString();
                }

                paramExt = string.Format("{0}={1}", Pixie.PRM_VALUENAME, Pixie.GV_USER_MEMBERID);
                result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
                if (result == 0)
                {
                    // int.Parse throws if the returned text is not a whole number.
                    data.MemberId = int.Parse(sbResult.ToString());
                }

                return data;
            }
        }

        /// <summary>
        /// Runs DoRegister with the caller's extra parameters through a SimpleThreadJob and returns
        /// the result of Run. OnRegisterFinished later raises IsRegistered only on success.
        /// </summary>
        public bool Register(string paramExt)
        {
            SimpleThreadJob<string> registerJob = new SimpleThreadJob<string>(DoRegister);
            registerJob.Finished += OnRegisterFinished;
            return registerJob.Run(paramExt);
        }

        /// <summary>
        /// No Finished handler is attached, so the result code of DoUpdateProfile is not observed.
        /// </summary>
        public bool UpdateProfile()
        {
            SimpleThreadJob updateProfileJob = new SimpleThreadJob(DoUpdateProfile);
            return updateProfileJob.Run();
        }

        public bool CheckForConnectionToUpdateServer()
        {
            // The URI supplies the port: a bare host gives 80, and a setting such as "host:8080"
            // gives 8080.
            Uri server = new Uri("http://" + updateServerHost);
            string host = server.Host;
            int port = server.Port;
            int timeout = 2000;

            bool connected = false;
            using (TcpClient tcpClient = new TcpClient())
            {
                try
                {
                    // The 2000 ms wait keeps the check bounded. A connection still pending after
                    // the wait counts as not connected, and any exception yields false.
                    var result = tcpClient.BeginConnect(host, port, null, null);
                    if (result.AsyncWaitHandle.WaitOne(timeout, false))		// wait for connection
                    {
                        connected = tcpClient.Connected;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return connected;
        }

        /// <summary>
        /// OnEnterActivationKeysFinished refreshes licences when the key entry returns an accepted
        /// status code.
        /// </summary>
        public bool EnterActivationKeys()
        {
            SimpleThreadJob enterKeysJob = new SimpleThreadJob(DoEnterActivationKeys);
            enterKeysJob.Finished += OnEnterActivationKeysFinished;
            return enterKeysJob.Run();
        }

        public string SerialNumber
        {
            get
            {
                // Returns the serial of the first product in m_ProductIds that has one, or an
                // empty string. The setter always throws NotSupportedException.
                foreach (int productId in m_ProductIds)
                {
                    StringBuilder sbResult = new StringBuilder(255);
                    string paramExt = string.Format("{0}={1},{2}={3}",
                        Pixie.PRM_PRODUCTID, productId,
                        Pixie.PRM_VALUENAME, Pixie.GV_PROD_SERIAL);
                    int result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
                    if (result == 0)
                    {
                        return sbResult.ToString();
                    }
                }
                return string.Empty;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public string ChallengeKey
        {
            get
            {
                // An unsuccessful read of the system value gives an empty string, and the setter
                // throws NotSupportedException.
                StringBuilder sbResult = new StringBuilder(255);
                string paramExt = string.Format("{0}={1}", Pixie.PRM_VALUENAME, Pixie.GV_SYSTEM_CHALLENGEKEY);
                int result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
                if (result != 0)
                {
                    return string.Empty;
                }
                return sbResult.ToString();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public ActivationType GetActivationType(Features feature)
        {
            int bestProductId;

            // The best product is discarded here; only DoActivate uses it.
            return GetActivationType(feature, out bestProductId);
        }

        public ExpirationType GetExpirationType(Features feature)
        {
            // Features without a table entry report NOT_ACTIVATED without asking Pixie.
            if (!m_FeatureInfos.ContainsKey(feature))
            {
                return ExpirationType.NOT_ACTIVATED;
            }

            string paramExt = string.Format("{0}={1}",
                Pixie.PRM_FEATUREID, (int)m_FeatureInfos[feature].FeatureId);
            int result = m_Pixie.PixieCommand(Pixie.CMD_CHECKFEATURE, paramExt, null);
            // Good maps to PERMANENT, Demo and Remind map to TIME_LIMITED, and the three expired
            // codes map to EXPIRED. Every other code, including those above 10, maps to
            // NOT_ACTIVATED.
            switch ((Pixie.ResultCodes)result)
            {
                case Pixie.ResultCodes.Expired:
                    return ExpirationType.EXPIRED;
                case Pixie.ResultCodes.Good:
                    return ExpirationType.PERMANENT;
                case Pixie.ResultCodes.Demo:
                case Pixie.ResultCodes.Remind:
                    return ExpirationType.TIME_LIMITED;
                case Pixie.ResultCodes.DemoExpired:
                case Pixie.ResultCodes.RemindExpired:
                    return ExpirationType.EXPIRED;
                default:
                    return ExpirationType.NOT_ACTIVATED;
            }
        }
        
        public DateTime GetExpirationDate(Features feature)
        {
            // Returns MinValue for an unknown feature or a failed read. Returns MaxValue when the
            // remaining-days value is 0 or is not a number.
            if (!m_FeatureInfos.ContainsKey(feature))
            {
                return DateTime.MinValue;
            }

            StringBuilder sbResult = new StringBuilder(255);
            string paramExt = string.Format("{0}={1},{2}={3}",
                Pixie.PRM_FEATUREID, (int)m_FeatureInfos[feature].FeatureId,
                Pixie.PRM_VALUENAME, Pixie.GV_FEAT_EXPIREREMAIN);
            int result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
            if (result != 0)
            {
                return DateTime.MinValue;
            }
            int iDays = 0;
            int.TryParse(sbResult.ToString(), out iDays);
            if (iDays == 0)
            {
                return DateTime.MaxValue;
            }
            // Otherwise the result is today's UTC date plus the remaining days, with the time of
            // day dropped. For example, 12 days read on some UTC day gives midnight twelve days
            // later.
            DateTime now = DateTime.UtcNow;
            return now.Date.AddDays(iDays);
        }

        public bool CanActivate
        {
            get
            {
                return m_CanActivate;
            }
            set
            {
                // PropertyChanged fires only when the value actually changes.
                if (m_CanActivate != value)
                {
                    m_CanActivate = value;
                    OnPropertyChanged("CanActivate");
                }
            }
        }

        public bool Activate(Features feature)
        {
            // The gate is closed here and reopened by OnActivateFinished, so a second Activate
            // before the job finishes returns false.
            if (!CanActivate)
            {
                return false;
            }
            CanActivate = false;

            // Stored because OnActivateFinished receives only the result code.
            m_ActiveFeature = feature;
            SimpleThreadJob<Features> activateJob = new SimpleThreadJob<Features>(DoActivate);
            activateJob.Finished += OnActivateFinished;
            return activateJob.Run(feature);	
        }

        public event EventHandler FeaturesChanged;
        private void OnFeaturesChanged()
        {
            // Raised after activation, after key entry and after each patched feature, so
            // listeners know to query licence states again.
            if (FeaturesChanged != null)
            {
                FeaturesChanged(this, EventArgs.Empty);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Starts an asynchronous download of the named patch into the user's Personal folder and
        /// counts it as active. Good is returned as soon as the download is started, not when it
        /// completes.
        /// </summary>
        private int DoDownloadPatch(string paramExt)
        {
            // An empty name returns NoPatchFileResultCode without counting a download.
            if (paramExt == string.Empty)
            {
                return NoPatchFileResultCode;
            }
            Uri o_uri_patch = new Uri(patchFilesBaseUrl + paramExt);

            string destFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), paramExt);
            
            httpDownload.BeginDownload(o_uri_patch,	destFile, null, OnDownloadDone);
            ++m_iActiveDownloads;
            return (int)Pixie.ResultCodes.Good;
        }

        /// <summary>
        /// The count drops without inspecting downloadResult. DoInstallAvailableUpdates later
        /// applies only patch files that exist on disk.
        /// </summary>
        void OnDownloadDone(IAsyncDownloadResult downloadResult)
        {
            --m_iActiveDownloads;
        }

        /// <summary>
        /// Registers m_ProductIds[0] with the current UI language, a fixed product name, 7 remind
        /// days and the force flag. Caller parameters are appended, so "x=1" gives "...,force,x=1".
        /// An empty product list fails with RegistrationFailed before Pixie is called.
        /// </summary>
        private int DoRegister(string paramExt)
        {
            if (m_ProductIds.Count == 0)
            {
                return (int)Pixie.ResultCodes.RegistrationFailed;
            }

            string language = m_Pixie.GetLanguageId(Translator.Global.CurrentCulture);
            string paramExtDefault = string.Format("{0}={1},{2}={3},{4}={5},{6}={7},force",
                Pixie.PRM_PRODUCTID, m_ProductIds[0],
                Pixie.PRM_LANGUAGEID, language,
                Pixie.PRM_PRODNAME, "TVCenter Pro",
                Pixie.PRM_REMINDDAYS, 7
                );
            if (!string.IsNullOrEmpty(paramExt))
            {
                paramExtDefault = paramExtDefault + "," + paramExt;
            }

            int result = m_Pixie.PixieCommand(Pixie.CMD_REGISTER, paramExtDefault, null);
            return result;
        }

        /// <summary>
        /// Only a Good result announces IsRegistered, and failures raise nothing.
        /// </summary>
        private void OnRegisterFinished(int result)
        {
            if (result != (int)Pixie.ResultCodes.Good)
            {
                return;
            }
            OnPropertyChanged("IsRegistered");
        }

        /// <summary>
        /// Sends a link command for the first product that points at the profile URL. With no
        /// products it returns ErrorNoProductID.
        /// </summary>
        private int DoUpdateProfile()
        {
            if (m_ProductIds.Count == 0)
                return (int)Pixie.ResultCodes.ErrorNoProductID;
            string paramExt = string.Format("{0}={1},{2}={3}",
                Pixie.PRM_PRODUCTID, m_ProductIds[0],
                Pixie.PRM_URL, registerProfileUrl);
            int result = m_Pixie.PixieCommand(Pixie.CMD_LINK, paramExt, null);

            return result;
        }

        /// <summary>
        /// Opens key entry for the first product in the current UI language. With no products it
        /// returns ErrorNoProductID.
        /// </summary>
        private int DoEnterActivationKeys()
        {
            if (m_ProductIds.Count == 0)
                return (int)Pixie.ResultCodes.ErrorNoProductID;
            string language = m_Pixie.GetLanguageId(Translator.Global.CurrentCulture);
            string paramExt = string.Format("{0}={1},{2}={3}",
                Pixie.PRM_PRODUCTID, m_ProductIds[0],
                Pixie.PRM_LANGUAGEID, language);
            int result = m_Pixie.PixieCommand(Pixie.CMD_KEYENTRY, paramExt, null);
            return result;
        }

        private void OnEnterActivationKeysFinished(int result)
        {
            // Each listed status code, including 10, counts as an accepted key entry. The handler
            // reconciles linked codecs, announces IsRegistered again, re-evaluates DOLBY and EAC3,
            // installs queued patches and raises FeaturesChanged; any other code changes nothing.
            switch ((Pixie.ResultCodes)result)
            {
                case Pixie.ResultCodes.Good:
                case Pixie.ResultCodes.Remind:
                case Pixie.ResultCodes.RemindExpired:
                case Pixie.ResultCodes.Expired:
                case Pixie.ResultCodes.Demo:
                case Pixie.ResultCodes.DemoExpired:
                case (Pixie.ResultCodes)LastStatusResultCode:
                    HandleLinkedFeatures();
                    OnPropertyChanged("IsRegistered");
                    SpecialFeatureTreatment(Features.DOLBY);
                    SpecialFeatureTreatment(Features.EAC3);
                    InstallAvailableUpdates(string.Empty);
                    OnFeaturesChanged();
                    break;
            }
        }

        /// <summary>
        /// DISTANTV_MOBILE and DISTANTV are decided only by which products are present, checked in
        /// a fixed order. Every other feature reads each product's value named by the feature's
        /// SerialName and parses it as an ActivationType number.
        /// </summary>
        private ActivationType GetActivationType(Features feature, out int bestProductId)
        {
            bestProductId = -1;
            // An unknown feature or an empty product list gives NOT_ACTIVATED, with bestProductId
            // left at -1.
            if (!m_FeatureInfos.ContainsKey(feature) || m_ProductIds.Count == 0)
            {
                return ActivationType.NOT_ACTIVATED;
            }

            // The checking order is Premium full, then Premium trial, then Mobile full, then
            // Mobile trial. If none is present, the first product is used and the type is
            // TIME_LIMITED_UNDEFINED.
            if (feature == Features.DISTANTV_MOBILE)
            {
                if (m_ProductIds.Contains(DistanTvPremiumProductId))
                {
                    bestProductId = DistanTvPremiumProductId;
                    return ActivationType.PERMANENT;
                }
                else if (m_ProductIds.Contains(DistanTvPremiumTrialProductId))
                {
                    bestProductId = DistanTvPremiumTrialProductId;
                    return ActivationType.TIME_LIMITED_30_DAYS;
                }
                else if (m_ProductIds.Contains(DistanTvMobileProductId))
                {
                    bestProductId = DistanTvMobileProductId;
                    return ActivationType.PERMANENT;
                }
                else if (m_ProductIds.Contains(DistanTvMobileTrialProductId))
                {
                    bestProductId = DistanTvMobileTrialProductId;
                    return ActivationType.TIME_LIMITED_30_DAYS;
                }
                else
                {
                    bestProductId = m_ProductIds[0];
                    return ActivationType.TIME_LIMITED_UNDEFINED;
                }
            }
            else if (feature == Features.DISTANTV)
            {
                // The Premium trial is checked before Premium full here, so a machine with both
                // gets TIME_LIMITED_30_DAYS. Classic follows, and the fallback is the first
                // product with TIME_LIMITED_UNDEFINED.
                if (m_ProductIds.Contains(DistanTvPremiumTrialProductId))
                {
                    bestProductId = DistanTvPremiumTrialProductId;
                    return ActivationType.TIME_LIMITED_30_DAYS;
                }
                else if (m_ProductIds.Contains(DistanTvPremiumProductId))
                {
                    bestProductId = DistanTvPremiumProductId;
                    return ActivationType.PERMANENT;
                }
                else if (m_ProductIds.Contains(DistanTvClassicProductId))
                {
                    bestProductId = DistanTvClassicProductId;
                    return ActivationType.PERMANENT;
                }
                else
                {
                    bestProductId = m_ProductIds[0];
                    return ActivationType.TIME_LIMITED_UNDEFINED;
                }

            }
            // Keeps the lowest parsed value, except that while the best value is 0 the next parsed
            // value replaces it. For example, 3 then 1 gives 1 (PERMANENT) from the second
            // product, 2 then 0 gives 0, and 0 then 2 gives 2. Unreadable or non-numeric values
            // are skipped, and bestProductId stays -1 if nothing parses.
            int iBestResult = 0;
            foreach (int productId in m_ProductIds)
            {
                StringBuilder sbResult = new StringBuilder(255);
                string paramExt = string.Format("{0}={1},{2}={3}",
                    Pixie.PRM_PRODUCTID, productId,
                    Pixie.PRM_VALUENAME, m_FeatureInfos[feature].SerialName);
                int result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
                if (result == 0)
                {
                    int iResult = 0;
                    if (int.TryParse(sbResult.ToString(), out iResult))
                    {
                        if (iBestResult == 0)
                        {
                            iBestResult = iResult;
                            bestProductId = productId;
                        }
                        else
                        {
                            if (iBestResult > iResult)
                            {
                                iBestResult = iResult;
                                bestProductId = productId;
                            }
                        }
                    }
                }
            }
            // Numbers outside the enum are cast unchanged, so 5 becomes an unnamed ActivationType
            // value.
            return (ActivationType)iBestResult;
        }

        /// <summary>
        /// PERMANENT writes a permanent full licence directly. Other types run a feature check for
        /// the best product with the unlock-UI flag, and add the free-feature flag only for
        /// TIME_LIMITED_30_DAYS. TIME_LIMITED_UNDEFINED and out-of-enum values take that path
        /// without the flag.
        /// </summary>
        private int DoActivate(Features feature)
        {
            if (!m_FeatureInfos.ContainsKey(feature))
            {
                return (int)Pixie.ResultCodes.AddFeatureFailure;
            }

            int bestProductId;
            ActivationType activationType = GetActivationType(feature, out bestProductId);
            if (activationType == ActivationType.NOT_ACTIVATED)
            {
                return (int)Pixie.ResultCodes.AddFeatureFailure;                
            }

            if (activationType == ActivationType.PERMANENT)
            {
                return SetActivationStatus(feature, 0);
            }

            string paramExt = string.Format("{0}={1},{2}={3},{4}",
                Pixie.PRM_PRODUCTID, bestProductId,
                Pixie.PRM_FEATUREID, (int)m_FeatureInfos[feature].FeatureId,
                Pixie.PRM_UNLOCKUI);
            if (activationType == ActivationType.TIME_LIMITED_30_DAYS)
            {
                paramExt = paramExt + "," + Pixie.PRM_FREEFEATURE;
            }
            int result = m_Pixie.PixieCommand(Pixie.CMD_CHECKFEATURE, paramExt, null);
            return result;
        }

        /// <summary>
        /// CanActivate is reopened whatever the result, and the follow-up refresh happens only on
        /// Good.
        /// </summary>
        private void OnActivateFinished(int result)
        {
            CanActivate = true;
            switch ((Pixie.ResultCodes)result)
            {
                case Pixie.ResultCodes.Good:
                    HandleLinkedFeatures();
                    OnPropertyChanged("IsRegistered");
                    SpecialFeatureTreatment(m_ActiveFeature);
                    InstallAvailableUpdates(string.Empty);
                    OnFeaturesChanged();
                    break;
            }
        }

        /// <summary>
        /// Removes the feature's licence entry by Pixie feature ID. A feature missing from the
        /// table returns AddFeatureFailure.
        /// </summary>
        private int DeleteFeature(Features feature)
        {
            if (!m_FeatureInfos.ContainsKey(feature))
            {
                return (int)Pixie.ResultCodes.AddFeatureFailure;
            }
            FeatureInfo info = m_FeatureInfos[feature];

            string paramExt = string.Format("{0}={1}", Pixie.PRM_FEATUREID, (int)info.FeatureId);
            int result = m_Pixie.PixieCommand(Pixie.CMD_DELFEATURE, paramExt, null);
            return result;
        }

        /// <summary>
        /// Replaces the entry with a demo-type licence that has a permanent expire type, value 0
        /// and the demo key. The delete result is ignored, so the add runs even when no entry
        /// existed.
        /// </summary>
        private int SetExpiredStatus(Features feature)
        {
            DeleteFeature(feature);
            if (!m_FeatureInfos.ContainsKey(feature))
            {
                return (int)Pixie.ResultCodes.AddFeatureFailure;
            }
            FeatureInfo info = m_FeatureInfos[feature];

            string paramExt = string.Format("{0}={1},{2}={3},{4}={5},{6}={7},{8}={9},{10}={11},{12}={13}",
                Pixie.PRM_FEATUREID, (int)info.FeatureId,
                Pixie.PRM_FEATUREALIAS, info.Alias,
                Pixie.PRM_FEATURENAME, info.Name,
                Pixie.PRM_LICENSETYPE, Pixie.PRMVAL_DEMO,
                Pixie.PRM_EXPIRETYPE, Pixie.PRMVAL_PERMANENT,
                Pixie.PRM_EXPIREVALUE, 0,
                Pixie.PRM_KEY, info.DemoKey);
            int result = m_Pixie.PixieCommand(Pixie.CMD_ADDFEATURE, paramExt, null);
            return result;
        }
        /// <summary>
        /// Writes a full licence. When days is above 0, the entry is day-limited with the expire
        /// key, so 15 writes expire type days with value 15. Otherwise the entry has the permanent
        /// type and permanent key, and days is still passed as the value.
        /// </summary>
        private int SetActivationStatus(Features feature, int days)
        {
            if (!m_FeatureInfos.ContainsKey(feature))
            {
                return (int)Pixie.ResultCodes.AddFeatureFailure;
            }
            FeatureInfo info = m_FeatureInfos[feature];

            string paramExt = string.Format("{0}={1},{2}={3},{4}={5},{6}={7},{8}={9},{10}={11},{12}={13}",
                Pixie.PRM_FEATUREID, (int)info.FeatureId,
                Pixie.PRM_FEATUREALIAS, info.Alias,
                Pixie.PRM_FEATURENAME, info.Name,
                Pixie.PRM_LICENSETYPE, Pixie.PRMVAL_FULL,
                Pixie.PRM_EXPIRETYPE, days > 0 ? Pixie.PRMVAL_DAYS : Pixie.PRMVAL_PERMANENT,
                Pixie.PRM_EXPIREVALUE, days,
                Pixie.PRM_KEY, days > 0 ? info.ExpireKey : info.PermanentKey);

            int result = m_Pixie.PixieCommand(Pixie.CMD_ADDFEATURE, paramExt, null);
            return result;
        }

        /// <summary>
        /// Looks for the feature file in a fixed PVR folder under common program files. The feature
        /// counts as installed only if the file exists and its product version string differs from
        /// FeatureFileVersion. An empty file name gives false, and a feature missing from the table
        /// leaves the path empty so File.Exists fails.
        /// </summary>
        private bool IsFeatureInstalled(Features feature)
        {
            string sPath = "";
            try
            {
                string s_FeatureFile = m_FeatureInfos[feature].FeatureFile;
                if (s_FeatureFile == string.Empty)
                {
                    return false;
                }
                sPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                sPath = Path.Combine(sPath, "WELTETIX Systems");
                sPath = Path.Combine(sPath, "PVR");
                sPath = Path.Combine(sPath, s_FeatureFile);
            }
            catch
            {
            }

            if (!File.Exists(sPath))
            {
                return false;
            }
            FileVersionInfo oFVInfo = FileVersionInfo.GetVersionInfo(sPath);
            string fileVersion = string.Format("{0}.{1}.{2}.{3}",
                oFVInfo.ProductMajorPart, oFVInfo.ProductMinorPart, oFVInfo.ProductBuildPart, oFVInfo.ProductPrivatePart);

            if (fileVersion == m_FeatureInfos[feature].FeatureFileVersion)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clearing the field leaves Terminate nothing to abort.
        /// </summary>
        private void OnInstallUpdatesFinished(int result)
        {
            m_UpdateJob = null;
        }

        /// <summary>
        /// Each call replaces m_UpdateJob, so Terminate can abort only the most recent update job.
        /// </summary>
        public bool InstallAvailableUpdates(string paramExt)
        {
            m_UpdateJob = new SimpleThreadJob<string>(DoInstallAvailableUpdates);
            m_UpdateJob.Finished += OnInstallUpdatesFinished;
            return m_UpdateJob.Run(paramExt);
        }

        private int DoInstallAvailableUpdates(string paramExt)
        {
            try
            {
                // Waits for pending downloads in 200 ms steps, at most 1000 times (200 seconds),
                // and then goes on even if some downloads are still running.
                int iMaxTry = 1000;
                while (iMaxTry > 0 && m_iActiveDownloads != 0)
                {
                    iMaxTry--;
                    System.Threading.Thread.Sleep(200);
                }

                if (m_PatchList.Count == 0)
                {
                    return (int)Pixie.ResultCodes.Good;
                }

                IList<string> files = new List<string>();
                foreach (Features feature in m_PatchList)
                {
                    string sFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        m_FeatureInfos[feature].DownloadPatchFile);
                    // Only patch files that actually arrived are applied. If none exist, the
                    // method returns before m_PatchList is cleared, so a later call sees the same
                    // queue.
                    if (File.Exists(sFile))
                    {
                        files.Add(sFile);
                    }
                }
                if (files.Count == 0)
                {
                    return (int)Pixie.ResultCodes.Good;
                }

                try
                {
                    // The Windows Installer product code depends on Is64Bit. All patches are
                    // applied silently in one call, with the REINSTALL property naming the
                    // features to reinstall.
                    string strInstallerGUID = Is64Bit ? "{E29B2B35-C365-4C9A-8C5C-224E3B9A9ED1}" : "{7426D8C8-7323-4A3D-9F94-2465B95C26B5}";

                    Microsoft.Deployment.WindowsInstaller.Installer.SetInternalUI(InstallUIOptions.Silent);
                    Microsoft.Deployment.WindowsInstaller.Installer.ApplyMultiplePatches(files, strInstallerGUID, "REINSTALL=TVCenter,COM,PVR,TBone");
                }
                catch (Exception)
                {
                }

                // Installer exceptions are swallowed above. Each queued feature except
                // DISTANTV_MOBILE is then judged by its file: an installed feature is activated,
                // any other is set to expired demo status, and FeaturesChanged fires per feature.
                foreach (Features feature in m_PatchList)
                {
                    if (feature == Features.DISTANTV_MOBILE)
                    {
                        continue;
                    }

                    if (IsFeatureInstalled(feature))
                    {
                        DoActivate(feature);
                    }
                    else
                    {
                        SetExpiredStatus(feature);
                    }
                    OnFeaturesChanged();
                }
                // Once cleared, features whose install did not produce the file are not retried
                // until they are queued again.
                m_PatchList.Clear();
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Abort from Terminate raises ThreadAbortException inside this method, and the
                // remaining steps are skipped.
                return (int)Pixie.ResultCodes.UndefinedError;
            }
            return (int)Pixie.ResultCodes.Good;
        }
           
        /// <summary>
        /// If FFMpeg already reports an ac3 codec, nothing more is needed. Otherwise, when the
        /// DOLBY check returns 0, the FFMPEG patch for this bitness is queued under DISTANTV_MOBILE
        /// and its download started. The method returns false only when that DOLBY check is
        /// non-zero.
        /// </summary>
        private bool DolbyForDistanTVMobile()
        {
            FFMpeg ffmpeg = new FFMpeg();
            if (ffmpeg.CodecInfos.HasCodec("ac3"))
            {
                return true;
            }

            string paramExt = string.Format("{0}={1}",
                Pixie.PRM_FEATUREID, (int)m_FeatureInfos[Features.DOLBY].FeatureId);
            int result = m_Pixie.PixieCommand(Pixie.CMD_CHECKFEATURE, paramExt, null);
            if (result != 0)
            {
                return false;
            }

            // Sets the patch name that DoInstallAvailableUpdates looks for. DISTANTV_MOBILE itself
            // is then skipped by the activation loop after installing.
            m_FeatureInfos[Features.DISTANTV_MOBILE].DownloadPatchFile = Is64Bit ? "PatchPackage_FFMPEG_64Bit.msp" : "PatchPackage_FFMPEG_32Bit.msp";
            m_PatchList.Add(Features.DISTANTV_MOBILE);
            DoDownloadPatch(m_FeatureInfos[Features.DISTANTV_MOBILE].DownloadPatchFile);
            return true;
        }

        /// <summary>
        /// Handles DOLBY and EAC3 only and returns false for every other feature, which sends
        /// InstallFeatures down its generic path. For these two features it returns true while they
        /// are in the table, even when nothing changes.
        /// </summary>
        private bool SpecialFeatureTreatment(Features feature)
        {
            if (feature != Features.DOLBY && feature != Features.EAC3)
            {
                return false;
            }

            string paramExt = string.Format("{0}={1}", Pixie.PRM_FEATUREID, (int)m_FeatureInfos[feature].FeatureId);
            int result = m_Pixie.PixieCommand(Pixie.CMD_CHECKFEATURE, paramExt, null);
            // Acts only on codes above 10, Expired, RemindExpired and Good, and any other code
            // leaves the entry untouched.
            if (result > LastStatusResultCode ||
                result == (int)Pixie.ResultCodes.Expired ||
                result == (int)Pixie.ResultCodes.RemindExpired ||
                result == (int)Pixie.ResultCodes.Good)
            {
                int iBestProduct;
                ActivationType activationType = GetActivationType(feature, out iBestProduct);
                // A Good check takes this branch whatever the products' stored activation type is.
                if (activationType == ActivationType.PERMANENT ||
                    result == (int)Pixie.ResultCodes.Good)
                {
                    // Add permanent feature
                    PTrace.D1("Add permanent feature {0}", feature);

                    if (!IsFeatureInstalled(feature))
                    {
                        if (!m_FeatureInfos.ContainsKey(feature))
                        {
                            return false;
                        }
                        // Without a connection the patch cannot be fetched, so the feature is put
                        // into expired demo status instead.
                        bool bIsConnected = CheckForConnectionToUpdateServer();
                        if (!bIsConnected)
                        {
                            SetExpiredStatus(feature);
                            return true;
                        }

                        // The download completes asynchronously. Once the patch is applied and the
                        // file is found, DoInstallAvailableUpdates activates the feature through
                        // DoActivate.
                        m_PatchList.Add(feature);
                        DoDownloadPatch(m_FeatureInfos[feature].DownloadPatchFile);
                    }
                    // An installed file with a non-Good check gets a permanent full licence, while
                    // a Good entry is left as it is.
                    if (IsFeatureInstalled(feature) && result != (int)Pixie.ResultCodes.Good)
                    {
                        SetActivationStatus(feature, 0);
                    }
                    // For DOLBY, DolbyForDistanTVMobile may also queue the FFMPEG patch.
                    if (feature == Features.DOLBY)
                    {
                        DolbyForDistanTVMobile();
                    }
                }
                else
                {
                    // Set demo expired
                    PTrace.D1("Feature stays in expired demo status {0}", feature);
                    // With neither a PERMANENT product value nor a Good check, the feature is
                    // forced into expired demo status.
                    SetExpiredStatus(feature);
                }
            }
            return true;
        }

        /// <summary>
        /// Gives every table feature a licence entry. DOLBY and EAC3 go through
        /// SpecialFeatureTreatment, and the others are checked directly. Queued patches are
        /// installed afterwards.
        /// </summary>
        private void InstallFeatures()
        {
            foreach (Features feature in m_FeatureInfos.Keys)
            {
                // The parameter string is built up front but is only used on the generic path.
                string paramExt = string.Format("{0}={1}", Pixie.PRM_FEATUREID, (int)m_FeatureInfos[feature].FeatureId);
                if (!SpecialFeatureTreatment(feature))
                {
                    int result = m_Pixie.PixieCommand(Pixie.CMD_CHECKFEATURE, paramExt, null);
                    // Only a result above 10 writes a new entry. A feature whose products give
                    // TIME_LIMITED_30_DAYS or TIME_LIMITED_UNDEFINED gets 15 days here, not 30,
                    // and lower codes are only traced.
                    if (result > LastStatusResultCode)
                    {
                        int iBestProduct;
                        ActivationType activationType = GetActivationType(feature, out iBestProduct);
                        if (activationType == ActivationType.PERMANENT)
                        {
                            // Add permanent feature
                            PTrace.D1("Add permanent feature {0}", feature);
                            SetActivationStatus(feature, 0);
                        }
                        else                    
                        {
                            // Add 15 days activation
                            PTrace.D1("Add expiring feature {0}", feature);
                            SetActivationStatus(feature, 15);
                        }
                    }
                    else
                    {
                        PTrace.D1("Found feature {0} ({1} {2})",
                            feature, GetExpirationType(feature), GetExpirationDate(feature).ToShortDateString());
                    }
                }
            }
            // Starts the update job even when nothing was queued; the job then returns Good right
            // after waiting for downloads.
            InstallAvailableUpdates(string.Empty);
        }

        /// <summary>
        /// Keeps AAC and MPEG4 in step: if exactly one reports PERMANENT, the other gets a
        /// permanent full licence. For example, AAC Good with MPEG4 Demo makes MPEG4 permanent. A
        /// permanent DISTANTV_MOBILE then also forces H264 and AAC permanent.
        /// </summary>
        private void HandleLinkedFeatures()
        {
            bool isAACactive = GetExpirationType(Features.AAC) == ExpirationType.PERMANENT;
            bool isMpeg4Active = GetExpirationType(Features.MPEG4) == ExpirationType.PERMANENT;

            if (isAACactive && !isMpeg4Active)
            {
                SetActivationStatus(Features.MPEG4, 0);
            }
            else if (!isAACactive && isMpeg4Active)
            {
                SetActivationStatus(Features.AAC, 0);
            }

            if (GetExpirationType(Features.DISTANTV_MOBILE) == ExpirationType.PERMANENT)
            {
                SetActivationStatus(Features.H264, 0);
                SetActivationStatus(Features.AAC, 0);
            }
        }

        /// <summary>
        /// Moves known old serials of four older products to replacement serials. When a product's
        /// serial is in the map, the replacement product is stored with the validate flag. The old
        /// product is deleted only after that store succeeds, so a failed store keeps the old
        /// product.
        /// </summary>
        private void ExchangeSerialNumbers()
        {
            // Dictionary.Add throws on a repeated key, so each old serial can appear only once.
            // Several old serials may share one replacement.
            Dictionary<string, SerialInfo> exchangeMap = new Dictionary<string, SerialInfo>();
            exchangeMap.Add("<OLD_SERIAL_01>", new SerialInfo("<NEW_SERIAL_01>", (int)Pixie.ProductIDs.TVCenter5_SE));
            exchangeMap.Add("<OLD_SERIAL_02>", new SerialInfo("<NEW_SERIAL_01>", (int)Pixie.ProductIDs.TVCenter5_SE));
            exchangeMap.Add("<OLD_SERIAL_03>", new SerialInfo("<NEW_SERIAL_02>", (int)Pixie.ProductIDs.TVCenter5_SE));
            exchangeMap.Add("<OLD_SERIAL_04>", new SerialInfo("<NEW_SERIAL_03>", (int)Pixie.ProductIDs.TVCenter5_SE));
            exchangeMap.Add("<OLD_SERIAL_05>", new SerialInfo("<NEW_SERIAL_04>", (int)Pixie.ProductIDs.TVCenter5_SE));
            exchangeMap.Add("<OLD_SERIAL_06>", new SerialInfo("<NEW_SERIAL_05>", (int)Pixie.ProductIDs.TVCenter5_SE));
            exchangeMap.Add("<OLD_SERIAL_07>", new SerialInfo("<NEW_SERIAL_05>", (int)Pixie.ProductIDs.TVCenter5_SE));
            exchangeMap.Add("<OLD_SERIAL_08>", new SerialInfo("<NEW_SERIAL_01>", (int)Pixie.ProductIDs.TVCenter5_SE));
            exchangeMap.Add("<OLD_SERIAL_09>", new SerialInfo("<NEW_SERIAL_06>", (int)Pixie.ProductIDs.TVCenter5_SE));
            exchangeMap.Add("<OLD_SERIAL_10>", new SerialInfo("<NEW_SERIAL_07>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_11>", new SerialInfo("<NEW_SERIAL_07>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_12>", new SerialInfo("<NEW_SERIAL_07>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_13>", new SerialInfo("<NEW_SERIAL_08>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_14>", new SerialInfo("<NEW_SERIAL_01>", (int)Pixie.ProductIDs.TVCenter5_SE));
            exchangeMap.Add("<OLD_SERIAL_15>", new SerialInfo("<NEW_SERIAL_09>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_16>", new SerialInfo("<NEW_SERIAL_10>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_17>", new SerialInfo("<NEW_SERIAL_10>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_18>", new SerialInfo("<NEW_SERIAL_11>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_19>", new SerialInfo("<NEW_SERIAL_11>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_20>", new SerialInfo("<NEW_SERIAL_11>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_21>", new SerialInfo("<NEW_SERIAL_11>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_22>", new SerialInfo("<NEW_SERIAL_10>", (int)Pixie.ProductIDs.TVCenter5_Full));
            exchangeMap.Add("<OLD_SERIAL_23>", new SerialInfo("<NEW_SERIAL_12>", (int)Pixie.ProductIDs.TVCenter5_Ultimate));
            exchangeMap.Add("<OLD_SERIAL_24>", new SerialInfo("<NEW_SERIAL_12>", (int)Pixie.ProductIDs.TVCenter5_Ultimate));
            exchangeMap.Add("<OLD_SERIAL_25>", new SerialInfo("<NEW_SERIAL_01>", (int)Pixie.ProductIDs.TVCenter5_SE));
            exchangeMap.Add("<OLD_SERIAL_26>", new SerialInfo("<NEW_SERIAL_13>", (int)Pixie.ProductIDs.TVCenter5_SE));

            Pixie.ProductIDs[] productIds = new Pixie.ProductIDs[]{
                Pixie.ProductIDs.MediaCenter3_Full, Pixie.ProductIDs.MediaCenter3_SE, Pixie.ProductIDs.MediaCenter4, Pixie.ProductIDs.TVCenter4};
            foreach (Pixie.ProductIDs pid in productIds)
            {
                int productId = (int)pid;

                StringBuilder sbResult = new StringBuilder(255);
                string paramExt = string.Format("{0}={1},{2}={3}",
                    Pixie.PRM_PRODUCTID, productId,
                    Pixie.PRM_VALUENAME, Pixie.GV_PROD_SERIAL);
                int result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
                if (result == 0)
                {
                    string serial = sbResult.ToString();
                    // Products without a readable serial, or whose serial is not a map key, are
                    // left unchanged.
                    if (exchangeMap.ContainsKey(serial))
                    {
                        PTrace.D1("Found old serial for product {0}", (Pixie.ProductIDs)productId);
                        SerialInfo newSerial = exchangeMap[serial];
                        string language = m_Pixie.GetLanguageId(Translator.Global.CurrentCulture);
                        // This entry carries the replacement's product ID, not the old product's.
                        paramExt = string.Format("{0}={1},{2}={3},{4}={5},{6}={7}, validate",
                            Pixie.PRM_PRODNAME, "TVCenter Pro",
                            Pixie.PRM_PRODUCTID, newSerial.ProductId,
                            Pixie.PRM_SERIAL, newSerial.Serial,
                            Pixie.PRM_LANGUAGEID, language);
                        result = m_Pixie.PixieCommand(Pixie.CMD_STOREDATAENTRY, paramExt, null);
                        if (result != 0)
                        {
                            PTrace.DERR("Failed to add new product {0}", (Pixie.ProductIDs)productId);
                            continue;
                        }

                        // The delete names the old product ID with an empty serial and four
                        // positional flags, formatted as False or True. A failure here is only
                        // traced.
                        paramExt = string.Format("{0}={1},{2}={3},{4}={5},{6},{7},{8},{9}",
                            Pixie.PRM_PRODNAME, "TVCenter Pro",
                            Pixie.PRM_PRODUCTID, productId,
                            Pixie.PRM_SERIAL, "", 
                            false, true, true, false);
                        result = m_Pixie.PixieCommand(Pixie.CMD_DELPRODUCT, paramExt, null);
                        if (result != 0)
                        {
                            PTrace.DERR("Failed to delete old product {0}", (Pixie.ProductIDs)productId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A product counts as present when its serial can be read. The array order fixes the order
        /// of m_ProductIds, so element 0 is the first entry of this array that is present.
        /// </summary>
        private void SetupProductIds()
        {
            Pixie.ProductIDs[] productIds = new Pixie.ProductIDs[]{
                Pixie.ProductIDs.TVCenter_DistanTvPremium_FA,
                Pixie.ProductIDs.TVCenter_DistanTvMobile_FA,
                Pixie.ProductIDs.TVCenter_DistanTvPremium,
                Pixie.ProductIDs.TVCenter_DistanTvMobile,
                Pixie.ProductIDs.TVCenter5_Ultimate,
                Pixie.ProductIDs.TVCenter5_Full,
                Pixie.ProductIDs.TVCenter5_SE, 
                Pixie.ProductIDs.TVCenter5_LE, 
                Pixie.ProductIDs.TVCenter5_Demo};
            // A new list on each call means repeated scans do not duplicate products.
            m_ProductIds = new List<int>();
            foreach (Pixie.ProductIDs pid in productIds)
            {
                int productId = (int)pid;

                StringBuilder sbResult = new StringBuilder(255);
                string paramExt = string.Format("{0}={1},{2}={3}",
                    Pixie.PRM_PRODUCTID, productId,
                    Pixie.PRM_VALUENAME, Pixie.GV_PROD_SERIAL);
                int result = m_Pixie.PixieCommand(Pixie.CMD_GETVALUE, paramExt, sbResult);
                if (result == 0)
                {
                    PTrace.D1("Found product {0}", (Pixie.ProductIDs)productId);
                    m_ProductIds.Add(productId);
                }
            }
        }

        private bool Is64Bit
        {
            get
            {
                // The ProgramFiles(x86) environment variable exists on 64-bit Windows, so its
                // presence selects the 64-bit installer product code and patch packages.
                return (Environment.GetEnvironmentVariable("ProgramFiles(x86)") != null);
            }
        }

        /// <summary>
        /// Registers nine features, each keyed by its Features value, which is what the other
        /// methods look up. DISTANTV_MOBILE, DOLBY, AAC and EAC3 take bitness-specific patch
        /// packages chosen by Is64Bit. Dictionary.Add would throw on a second entry for the same
        /// value, so an alias such as Divx cannot be added next to DIVX.
        /// </summary>
        private void SetupFeatureInfos()
        {
            m_FeatureInfos = new Dictionary<Features, FeatureInfo>();
            m_FeatureInfos.Add(Features.MPEG2, new FeatureInfo(Pixie.FeatureIDs.MPEG2, Pixie.GV_PROD_SERMPEG2, 
                "MPEG2", "MPEG Encoding/Decoding",
                "<MPEG2_KEY_1>",
                "<MPEG2_KEY_2>",
                "<MPEG2_KEY_3>",
                string.Empty, string.Empty,
                "999999.msp"));
            m_FeatureInfos.Add(Features.DIVX, new FeatureInfo(Pixie.FeatureIDs.DivX, Pixie.GV_PROD_SERDIVX,
                "DIVX", "DivX Encoding/Decoding",
                "<DIVX_KEY_1>",
                "<DIVX_KEY_2>",
                "",
                string.Empty, string.Empty,
                "100276.msp"));
            m_FeatureInfos.Add(Features.H264, new FeatureInfo(Pixie.FeatureIDs.H264, Pixie.GV_PROD_SERH264, 
                "H264", "H264 Encoding/Decoding",
                "<H264_KEY_1>",
                "<H264_KEY_2>",
                "<H264_KEY_3>",
                string.Empty, string.Empty,
                "100203.msp"));
            m_FeatureInfos.Add(Features.MPEG4, new FeatureInfo(Pixie.FeatureIDs.MPEG4, Pixie.GV_PROD_SERMPEG4, 
                "MPEG4", "MPEG-4 Encoding/Decoding",
                "<MPEG4_KEY_1>",
                "<MPEG4_KEY_2>",
                "",
                string.Empty, string.Empty,
                "100109.msp"));
            m_FeatureInfos.Add(Features.DISTANTV, new FeatureInfo(Pixie.FeatureIDs.DistanTV, "n/a",  
                "DistanTV Classic", "DistanTV placeshift",
                "<DISTANTV_KEY_1>",
                "<DISTANTV_KEY_2>",
                "",
                string.Empty, string.Empty,
                "100430.msp"));
            m_FeatureInfos.Add(Features.DISTANTV_MOBILE, new FeatureInfo(Pixie.FeatureIDs.DistanTV_Mobile, "n/a",  
                "DistanTV Mobile", "DistanTV streaming to mobile devices",
                "<DISTANTV_MOBILE_KEY_1>",
                "<DISTANTV_MOBILE_KEY_2>",
                "<DISTANTV_MOBILE_KEY_3>",
                "FFMPEG.exe", "0.0.0.0",
                Is64Bit ? "PatchPackage_FFMPEG_64Bit.msp" : "PatchPackage_FFMPEG_32Bit.msp"));
            m_FeatureInfos.Add(Features.DOLBY, new FeatureInfo(Pixie.FeatureIDs.Dolby2Decoder, Pixie.GV_PROD_SERDOLBY2DEC, 
                "DOLBY2DEC", "Dolby 2CH Decoding",
                "<DOLBY2DEC_KEY_1>",
                "<DOLBY2DEC_KEY_2>",
                "<DOLBY2DEC_KEY_3>",
                "GalrozaAC3Decoder.ax", "0.0.0.0",
                Is64Bit ? "PatchPackage_Dolby_64bit.msp" : "PatchPackage_Dolby_32bit.msp"));
            m_FeatureInfos.Add(Features.AAC, new FeatureInfo(Pixie.FeatureIDs.AAC, Pixie.GV_PROD_SERAAC, 
                "AAC", "AAC Encoding/Decoding",
                "<AAC_KEY_1>",
                "<AAC_KEY_2>",
                "<AAC_KEY_3>",
                "pcleaacdec.ax", "0.0.0.0",
                Is64Bit ? "PatchPackage_AAC_64bit.msp" : "PatchPackage_AAC_32bit.msp"));
            m_FeatureInfos.Add(Features.EAC3, new FeatureInfo(Pixie.FeatureIDs.EAC3, Pixie.GV_PROD_SEREAC3, 
                "EAC3", "E-AC3 Encoding/Decoding",
                "<EAC3_KEY_1>",
                "<EAC3_KEY_2>",
                "<EAC3_KEY_3>",
                "WeltetixEAC3Codec.ax", "0.0.0.0",
                Is64Bit ? "PatchPackage_EAC3_64bit.msp" : "PatchPackage_EAC3_32bit.msp"));
        }

        /// <summary>
        /// Holds the replacement serial and product ID for one entry of the map in
        /// ExchangeSerialNumbers; only the constructor sets them.
        /// </summary>
        private class SerialInfo
        {
            public SerialInfo(string serial, int productId)
            {
                Serial = serial;
                ProductId = productId;
            }

            public string Serial { get; private set; }

            public int ProductId { get; private set; }
        }
    }
}
