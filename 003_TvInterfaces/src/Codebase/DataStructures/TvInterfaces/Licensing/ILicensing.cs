using System;

namespace WELTETIX.TV.Licensing
{
  /// <summary>
  /// A struct, so the RegisteredData property hands back a copy; changing its fields does not
  /// change the licensing state.
  /// </summary>
  public struct RegisteredData
  {
    public string FirstName;
    public string LastName;
    public string Email;
    public string RegionCode;
    public int MemberId;
  }

  /// <summary>
  /// Values are implicit and numbered from 0 in declaration order. Inserting a member shifts every
  /// later number, which breaks any feature stored or passed as an int.
  /// </summary>
  public enum Features
  {
    DivX,                 // DivX encoder
    H264,
    Mpeg2,                // MPEG-2 encoder
    Mpeg4,                // MPEG-4 encoder

    AAC,                  // AAC, HE-AAC decoder

    Dolby2Decoder,        // Dolby 2 decoder
    EAC3,                 // Dolby Digital Plus decoder

    DistanTv,             // Distan 'New Media Platform'-enabled
    DistanTvMobile,
    DistanTvPremium,
  }

  /// <summary>
  /// Unknown comes first, so default(ActivationType) is Unknown.
  /// </summary>
  public enum ActivationType
  {
    Unknown,              // check for connection to remote server
    Auto,                 // permanently, no code required
    Free,                 // trial, no code required
    Paid                  // after entering valid activation key
  }

  /// <summary>
  /// Unknown comes first, so default(ExpirationType) is Unknown.
  /// </summary>
  public enum ExpirationType
  {
    Unknown,              // (recorder hasn't initialized licensing info yet)
    Permanent,            // forever :-)
    Expiring,             // free trials
    Expired               // expiring, demo expired
  }

  /// <summary>
  /// Activation type, expiration type and date are all queried per Features value. One feature can
  /// be expiring while another is permanent.
  /// </summary>
  public interface ILicensing
  {
    void Initialize (IInitializationData config);
    void Terminate (IInitializationData config);

    bool   IsRegistered { get; }
    RegisteredData RegisteredData { get; }
    bool   Register(string paramExt);
    bool   UpdateProfile();

    string SerialNumber { get; set; }
    // Part of Digital-TVGuide's 'Free Until XXXX' scheme
    string ChallengeKey { get; set; }
    bool   EnterActivationKeys();
    bool   CheckForConnectionToUpdateServer();

    ActivationType GetActivationType(Features feature);
    ExpirationType GetExpirationType(Features feature);
    DateTime       GetExpirationDate(Features feature);
    bool           CanActivate { get; }
    bool           Activate(Features feature);

    event EventHandler FeaturesChanged;
  }
}
