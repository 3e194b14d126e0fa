/*
 * Holds read-only codec descriptions (name, description, decoder and encoder flags, type) and a
 * list of them that can look a codec up by name.
 */
using System.Collections.Generic;

namespace WELTETIX.Misc.Media
{
  public class FFMpegCodecInfo
  {
    public FFMpegCodecInfo(string name, string description, bool hasDecoder, bool hasEncoder, FFMpegCodecType codecType)
    {
      Name = name;
      Description = description;
      HasDecoder = hasDecoder;
      HasEncoder = hasEncoder;
      CodecType = codecType;
    }

    public string Name
    {
      get;
      private set;
    }

    public string Description
    {
      get;
      private set;
    }

    public bool HasDecoder
    {
      get;
      private set;
    }

    public bool HasEncoder
    {
      get;
      private set;
    }

    public FFMpegCodecType CodecType
    {
      get;
      private set;
    }
  }

  public class FFMpegCodecInfoCollection : List<FFMpegCodecInfo>
  {
    public bool HasCodec(string name)
    {
      return (GetFFMpegCodecInfo(name) != null);
    }

    /// <summary>
    /// A linear scan that returns the first entry whose Name equals name exactly, case included;
    /// later duplicates are never returned, and null means no match, which HasCodec turns into
    /// false.
    /// </summary>
    public FFMpegCodecInfo GetFFMpegCodecInfo(string name)
    {
      foreach (FFMpegCodecInfo codec in this)
      {
        if (codec.Name == name)
          return codec;
      }
      return null;
    }
  }
}
