using System;
using WELTETIX.TV;

namespace WELTETIX.TV.Licensing
{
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
        DISTANTV_MOBILE
    };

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
        EXPIRED
    };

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
