using System;
using System.Drawing;

using WELTETIX.BaseMedia;
using WELTETIX.Transcode;
using WELTETIX.Misc;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.Mobile {
  /// <summary>
  /// Descripes the supported profiles of a Elreno SC1000.
  /// </summary>
  public class TranscodeCheckerSC1000 : IDeviceTranscodeCheck  {

    /// <summary>
    /// Gets the profile flags.
    /// </summary>
    /// <value>The profile flags.</value>
    public ProfileFlags ProfileFlags {
      get {
        return StaticTranscodeCheckerSC1000.ProfileFlags;
      }
    }

    /// <summary>
    /// Gets the version of the device checker.
    /// </summary>
    /// <value>The version.</value>
    public Version Version {
      get {
        return StaticTranscodeCheckerSC1000.Version;
      }
    }

    /// <summary>
    /// Gets the display name.
    /// </summary>
    /// <value>The display name.</value>
    public string DisplayName {
      get {
        return StaticTranscodeCheckerSC1000.DisplayName;
      }
    }

    /// <summary>
    /// Gets the ID.
    /// </summary>
    /// <value>The ID.</value>
    public Guid GroupID {
      get {
        return StaticTranscodeCheckerSC1000.GroupID;
      }
    }

    /// <summary>
    /// Determines whether the specified media type is supported.
    /// </summary>
    /// <param name="mt">The media T.</param>
    /// <returns>
    /// 	<c>true</c> if the specified media T is supported; otherwise, <c>false</c>.
    /// </returns>
    public bool IsSupported(MediaTypes mt) {
      return StaticTranscodeCheckerSC1000.IsSupported(mt);
    }

    /// <summary>
    /// Determines whether the specified item is supported.
    /// </summary>
    /// <param name="Item">The item.</param>
    /// <returns>
    /// 	<c>true</c> if the specified item is supported; otherwise, <c>false</c>.
    /// </returns>
    public bool IsSupported(IPMediaItem Item) {
      return StaticTranscodeCheckerSC1000.IsSupported(Item);
    }

    /// <summary>
    /// Registers the supported transcode profiles.
    /// </summary>
    /// <param name="manager">The manager.</param>
    /// <param name="flags">The flags.</param>
    public void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags) {
      StaticTranscodeCheckerSC1000.HandleProfileRegistration(manager, flags);
    }

  }

  /// <summary>
  /// Static form of the device rules, so they can be called without an instance.
  /// </summary>
  public class StaticTranscodeCheckerSC1000 {

    /// <summary>
    /// Gets the profile flags.
    /// </summary>
    /// <value>The profile flags.</value>
    public static ProfileFlags ProfileFlags {
      get {
        return DeviceProfileFlags.ElrenoSC1000;
      }
    }

    /// <summary>
    /// Gets the version of the device checker.
    /// </summary>
    /// <value>The version.</value>
    public static Version Version {
      get {
        return DeviceCheckerVersion.ElrenoSC1000;
      }
    }

    /// <summary>
    /// Gets the display name.
    /// </summary>
    /// <value>The display name.</value>
    public static string DisplayName {
      get {
        return DeviceNames.ElrenoSC1000;
      }
    }

    /// <summary>
    /// Gets the ID.
    /// </summary>
    /// <value>The ID.</value>
    public static Guid GroupID {
      get {
        return DeviceGroupIDs.ElrenoSC1000;
      }
    }

    /// <summary>
    /// Determines whether the specified media type is supported.
    /// </summary>
    /// <param name="IT">The media T.</param>
    /// <returns>
    /// 	<c>true</c> if the specified media T is supported; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsSupported(MediaTypes IT) {
      // Only audio, video and image are accepted. Every other media type returns false.
      switch (IT) {
        case MediaTypes.Audio: return true;
        case MediaTypes.Video: return true;
        case MediaTypes.Image: return true;
        default: return false;
      }
    }

    /// <summary>
    /// Determines whether the specified item is supported.
    /// </summary>
    /// <param name="Item">The item.</param>
    /// <returns>
    /// 	<c>true</c> if the specified item is supported; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsSupported(IPMediaItem Item) {
      // Item must also implement IPPropertiesStorage, because Store is used without a null check.
      // The checks run in order: the storage-subtype prefix match comes first, so such items are
      // accepted before any codec, size or TS rule is applied.
      IPPropertiesStorage Store = Item as IPPropertiesStorage;
      if (Store.StorageType == StorageTypes.WMP9 && Store.StorageSubtype.StartsWith("Rhapsody Media Server"))
        return true;
      // Satellit, Antenne, Cable
      if (Store.StorageType == StorageTypes.TS)
        return false;
      // A video item with an empty audio subtype is rejected. The cast assumes that video items
      // also expose audio properties.
      if (Item.MediaType == MediaTypes.Video && ((IPPropertiesAudio)Item).aStreamSubtype == Guid.Empty)
        return false;

      // Protected or fully shared storage is accepted whatever the codec. This test runs only
      // after the TS and empty-audio rejections.
      if (0 != (Store.StorageFlags & (StorageFlags.Protected | StorageFlags.FullShared))) {
        // hmm... what about TS and PS and Ogg
        return true;
      }

      if (MediaTypes.Audio == Item.MediaType) {
        IPPropertiesAudio AudioProps = Item as IPPropertiesAudio;
        // Listed subtypes pass outright. WMA V9 passes only up to two channels and 16 bits, so a
        // 6-channel WMA V9 item falls through to false. PCM passes only when the format tag is PCM
        // as well.
        if (AudioProps.aStreamSubtype == MediaSubType.MPEG1AudioPayload ||
          AudioProps.aStreamSubtype == MediaSubType.MPEG4_Audio ||
          AudioProps.aStreamSubtype == MediaSubType.WMA_V8 ||
          AudioProps.aStreamSubtype == MediaSubType.OGG_Vorbis ||
          (AudioProps.aStreamSubtype == MediaSubType.WMA_V9 && AudioProps.aChannels <= 2 && AudioProps.aBitsPerSample <= 16) ||
          (AudioProps.aStreamSubtype == MediaSubType.PCM && AudioProps.aCompressionType == FormatTag.PCM))
          return true;
      } else if (MediaTypes.Video == Item.MediaType) {
        IPPropertiesVideo VideoProps = Item as IPPropertiesVideo;
        // The size limit is checked before the codec. 720x480 passes, while 1280x720 fails on
        // width alone.
        if (VideoProps.vWidth > 720 || VideoProps.vHeight > 576)
          return false;
        Guid Subtype = VideoProps.vStreamSubtype;
        if (Subtype == MediaSubType.MPEG2_VIDEO || // We don't support the audio streams found in MPEG2 PS
          Subtype == MediaSubType.MPEG1Payload ||
          Subtype == MediaSubType.DivX ||
          Subtype == MediaSubType.DivX4 ||
          Subtype == MediaSubType.DivX5 ||
          Subtype == MediaSubType.XVid ||
          Subtype == MediaSubType.Div3
          ) {
          IPPropertiesAudio AudioProps = Item as IPPropertiesAudio;
          // An accepted video codec is still rejected when the audio compression type equals 2.
          if (AudioProps.aCompressionType != 2) {
            return true;
          }
        }
      } else if (MediaTypes.Image == Item.MediaType) {
        IPPropertiesImage Props = Item as IPPropertiesImage;
        // Only these image compression values are accepted. Any other value falls through to
        // false.
        if (Props.iCompressionType == 4 || Props.iCompressionType == 5 || Props.iCompressionType == 944130375 || Props.iCompressionType == 0)
          return true;
      }
      // Items that match no rule are rejected, including media types other than audio, video and
      // image.
      return false;
    }

    /// <summary>
    /// Registers the supported transcode profiles.
    /// </summary>
    /// <param name="manager">The manager.</param>
    /// <param name="flags">The flags.</param>
    public static void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags) {
      // there are no explicit profiles for SC1000 we can use WMATrans to passthrough
    }

  }

}
