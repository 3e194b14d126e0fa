using System;
using WELTETIX.BaseMedia;
using WELTETIX.Transcode;
using WELTETIX.Misc;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.Mobile {
  /// <summary>
  /// Descripes the supported profiles of a Creative Zen Vision:M.
  /// </summary>
  public class StaticTranscodeCheckerCreativeZenVisionM  {

    /// <summary>
    /// Gets the profile flags.
    /// </summary>
    /// <value>The profile flags.</value>
    public static ProfileFlags ProfileFlags {
      get {
        return DeviceProfileFlags.CreativeZenVisionM;
      }
    }

    /// <summary>
    /// Gets the version of the device checker.
    /// </summary>
    /// <value>The version.</value>
    public static Version Version {
      get {
        return DeviceCheckerVersion.CreativeZenVisionM;
      }
    }

    /// <summary>
    /// Gets the display name.
    /// </summary>
    /// <value>The display name.</value>
    public static string DisplayName {
      get {
        return DeviceNames.CreativeZenVisionM;
      }
    }

    /// <summary>
    /// The unmutable ID of the device.
    /// </summary>
    public static Guid GroupID {
      get {
        return DeviceGroupIDs.CreativeZenVisionM;
      }
    }

    /// <summary>
    /// Returns a indication whether the specified media type fits the requirements or not.
    /// </summary>
    /// <param name="mt">The media T.</param>
    /// <returns></returns>
    public static bool IsSupported(MediaTypes mt) {
      switch (mt) {
        case MediaTypes.Audio: return true;
        case MediaTypes.Video: return true;
        case MediaTypes.Image: return true;
        default: return false;
      }
    }

    /// <summary>
    /// Returns a indication whether the specified media item fits the requirements or not.
    /// </summary>
    /// <param name="Item">The media item to check</param>
    /// <returns>true if the media item is supported</returns>
    public static bool IsSupported(IPMediaItem Item) {
      // Item must also implement IPPropertiesStorage, or Store is null and the next line throws.
      IPPropertiesStorage Store = Item as IPPropertiesStorage;
      if (Store.StorageType != StorageTypes.File)
        return false;
      // Unlike the Archos checks, this tests the Protected flag rather than Absent.
      if (0 != (Store.StorageFlags & StorageFlags.Protected))
        return false;

      if (Item.MediaType == MediaTypes.Audio) {
        IPPropertiesAudio AudioProps = Item as IPPropertiesAudio;
        // Only MPEG-1 audio passes, with no channel limit.
        if (AudioProps.aStreamSubtype == MediaSubType.MPEG1AudioPayload)
          return true;
      } else if (Item.MediaType == MediaTypes.Video) {
        IPPropertiesVideo VideoProps = Item as IPPropertiesVideo;
        // Video items must also implement IPPropertiesAudio for this cast. Both MP3 and MPEG-1
        // audio tracks are accepted here.
        Guid aSubtype = ((IPPropertiesAudio)Item).aStreamSubtype;
        Guid vSubtype = VideoProps.vStreamSubtype;
        if ((vSubtype == MediaSubType.MPEG4_Video ||
          vSubtype == MediaSubType.DivX ||
          vSubtype == MediaSubType.DivX4 ||
          vSubtype == MediaSubType.DivX5 ||
          vSubtype == MediaSubType.XVid)
          && (aSubtype == MediaSubType.MP3 || aSubtype == MediaSubType.MPEG1AudioPayload)
          && (VideoProps.vWidth <= 720 && VideoProps.vHeight <= 576)
          )
          return true;
      } else if (Item.MediaType == MediaTypes.Image) {
        IPPropertiesImage Props = Item as IPPropertiesImage;
        if (Props.iCompressionType == 4 || Props.iCompressionType == 5 || Props.iCompressionType == 944130375 || Props.iCompressionType == 0)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Gets the version of all available TranscodeProfiles.
    /// </summary>
    /// <value>The version.</value>
    public static Version ProfilesVersion {
      // Stored groups below this version are rebuilt. Equal or newer ones are left untouched.
      get {
        //BumpHistory: 2008-05-04 - Initial 1.0.0.1
        return new Version(1, 0, 0, 2);
      }
    }

    /// <summary>
    /// Registers the supported transcode profiles.
    /// </summary>
    /// <param name="manager">The manager.</param>
    /// <param name="flags">The flags.</param>
    public static void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags) {
      // The key is the GUID string, so it must match DeviceGroupIDs.CreativeZenVisionM exactly.
      string groupId = GroupID.ToString();
      Version profilesVersion = ProfilesVersion;
      bool isRegistered = manager.IsGroupRegistered(groupId);
      // Unregister removes the group when present and never re-registers it.
      if (0 != (flags & HandleProfileRegistrationFlags.Unregister)) {
        if (isRegistered)
          manager.UnregisterGroup(groupId, true);
        return;
      }

      if (isRegistered) {
        CompressionProfileGroup titem = manager.GetGroup(groupId);
        if (titem.Version >= profilesVersion)
          return;
        else
          manager.UnregisterGroup(groupId, true);
      }


      manager.RegisterGroup(groupId, DisplayName, profilesVersion);
      CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Audio, "MP3", CompressionHelper.MP3);
      CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Video, "DIVXAVI", CompressionHelper.DivXAvi);
      CompressionHelper.RegisterGroup(manager, groupId, CompressionHelper.Image, "JPEG", CompressionHelper.JPEG);

      // Fixed profile ids reused across runs. A new value creates a separate profile instead of
      // replacing this one.
      Guid tempId1 = new Guid("841E6AA9-A8F1-4910-978A-981AEBD84866");
      Guid tempId2 = new Guid("76EFA065-466D-4674-8985-C778E0109A9D");
      Guid tempId3 = new Guid("84063F80-D372-4e61-A7EE-918194F9BA87");

      manager.RegisterProfile(CompressionHelper.CreateMP3(tempId1, "Zen Vision:M " + CompressionHelper.MP3));
      CompressionHelper.Link(manager, tempId1, groupId, CompressionHelper.Audio, "MP3");

      // Only a 4:3 variant at 320x240 exists here, with no widescreen profile.
      manager.RegisterProfile(CompressionHelper.CreateDivXAvi(
        tempId2, 
        "Zen Vision:M " + CompressionHelper.DivXAvi,
        new AspectRatio(4, 3),
        320, 240, null,
        0, null, 768000,
        null, 0, 0));
      CompressionHelper.Link(manager, tempId2, groupId, CompressionHelper.Video, "DIVXAVI");


      // Ascending sizes ending with an unbounded entry. 640x480 is twice 320x240 and equals the
      // JPEG maximum below.
      object[] imageTargetSizes = new object[] {
        new System.Drawing.Size(320, 240),
        new System.Drawing.Size(640, 480),
        new System.Drawing.Size(int.MaxValue, int.MaxValue)
      };
      manager.RegisterProfile(CompressionHelper.CreateJPEG(tempId3, "Zen Vision:M " + CompressionHelper.JPEG, 640, 480, imageTargetSizes));
      CompressionHelper.Link(manager, tempId3, groupId, CompressionHelper.Image, "JPEG");
    }



  }
}
