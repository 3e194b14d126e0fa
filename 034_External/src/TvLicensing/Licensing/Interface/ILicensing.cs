/*
 * Declares the licensing contract that LicensingManager implements. It defines the Features values
 * to license, the activation and expiration states reported per feature, and the registered user's
 * profile data. ILicensing combines licence queries with commands such as registration, key entry,
 * activation and update installation. Changes are announced through the FeaturesChanged and
 * PropertyChanged events.
 */
using System;
using WELTETIX.TV;

namespace WELTETIX.TV.Licensing
{
    /// <summary>
    /// Later members alias earlier ones by value, so DecodingAVC and IPod equal H264 and look up
    /// the same licence entry. ToString on a shared value may return any of the names that share
    /// it.
    /// </summary>
    public enum Features
    {
        DIVX,
        H264,
        MPEG2,
        MPEG4,
        AAC,
        DOLBY,
        EAC3,
        DISTANTV,
        DISTANTV_MOBILE,
        DistanTVPremium, VideoRecordingFunc, DecodingHD, AudioLOAS, HDTV, STEREO, MultiProgramming, ActivateTvApp, ActivateTvAddin,
        TV, HARDWARE, Recorder, TvChannelManager, TeletextImport, Epg, DvbcChannelOptimizer, TapeWare, Program_Guide, Add_Search_Wizard, MediaCenter,
        Teletext_Display, Teletext_Decode, Teletext_Recording, Teletext_Edit, Teletext_Record_Licence,
        Divx = DIVX, VideoMpg1Mpg2Mpeg4Avi = MPEG2, MpegAdvancedCodec = MPEG2, Mpeg4WbrAndHt = MPEG4, IPod = H264, DecodingAVC = H264,
        AudioHEAAC = AAC, Mpeg4AacLtHe = AAC, DOLBY51 = DOLBY, DistanTv = DISTANTV, DistanTV = DISTANTV, DistanTVMobile = DISTANTV_MOBILE
    };

    /// <summary>
    /// The values are explicit because LicensingManager casts numbers read per product straight to
    /// this type. For example, a stored 2 becomes TIME_LIMITED_30_DAYS and a stored 9 becomes
    /// NOT_AVAILABLE.
    /// </summary>
    public enum ActivationType
    {
        NOT_ACTIVATED = 0,
        PERMANENT = 1,
        TIME_LIMITED_30_DAYS = 2,
        TIME_LIMITED_UNDEFINED = 3,
        NOT_AVAILABLE = 9
    };

    public enum ExpirationType
    {
        NOT_ACTIVATED,
        PERMANENT,
        TIME_LIMITED,
        EXPIRED,
        Timespan,
        /// <summary>
        /// The aliases share the values of the first four members, so a comparison against Ok or
        /// Expired matches PERMANENT or EXPIRED.
        /// </summary>
        None = NOT_ACTIVATED, Invalid = NOT_ACTIVATED, Unlimited = PERMANENT, Ok = PERMANENT,
        Expires = TIME_LIMITED, LicenseWithExpirationDate = TIME_LIMITED, TimeTrial = TIME_LIMITED, TryPeriod = TIME_LIMITED,
        Expired = EXPIRED, LicenseExpired = EXPIRED
    };

    /// <summary>
    /// LicensingManager fills this one field at a time, and a field whose read fails stays null, or
    /// 0 for MemberId.
    /// </summary>
    public struct RegisteredData
    {
        public string FirstName;
        public string LastName;
        public string Email;
        public string RegionCode;
        public int MemberId;
    };

    public interface ILicensing : IInitializable
    {
        bool IsRegistered { get; }
        bool Register(string paramExt);
        bool UpdateProfile();
        bool EnterActivationKeys();
        bool CheckForConnectionToUpdateServer();
        RegisteredData RegisteredData { get; }

        bool CanActivate { get; set; }

        string SerialNumber { get; set; }
        string ChallengeKey { get; set; }

        ActivationType GetActivationType(Features feature);
        ExpirationType GetExpirationType(Features feature);
        DateTime GetExpirationDate(Features feature);

        bool InstallAvailableUpdates(string paramExt);

        bool Activate(Features feature);

        event EventHandler FeaturesChanged;
        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
