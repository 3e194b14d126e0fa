/*
 * Builds preset compression profiles and files them into named groups of a
 * CompressionProfileManager. RegisterGroup and Link both build the same dotted key,
 * root.media.codecGroup, from their arguments, so a profile lands in a group only when both calls
 * get identical segments and the group is registered first. Each Create method makes a
 * SmartCompressionProfile at version 1.0 with a media type and file extension. It then adds codec,
 * bitrate, frame rate, size and audio parameters, most with a default value and a list of allowed
 * values. CreateDivXAvi takes its defaults from fixed frame-rate and bitrate lists and from the
 * shared size tables at the end of the class when callers pass null or zero.
 */
using System;
using WELTETIX.BaseMedia;
using WELTETIX.Misc.DirectShow;
using System.Drawing;

namespace WELTETIX.Transcode
{
    /// <summary>
    /// Helper class that provides some functionality for the predefined profiles.
    /// The predefined profiles could live in separate assemblies but for clarity and convinience
    /// they live in this helper class.
    /// </summary>
    public class CompressionHelper
    {
        /// <summary>
        /// Shared strings that fit the media, codecGroup and displayName arguments of RegisterGroup
        /// and Link, so a group and the profiles linked to it can spell each segment the same way.
        /// </summary>
        public static string Audio = "Audio";
        public static string Video = "Video";
        public static string Image = "Image";
        public static string MP3 = "MP3";
        public static string JPEG = "JPEG";
        public static string MPEG4 = "MPEG4";
        public static string SP = "SP";
        /// <summary>
        /// The DivX names contain the ® character, so any code that compares against them must use
        /// the same string rather than a plain-ASCII spelling.
        /// </summary>
        public static string DivXAvi = "DivX® AVI";
        public static string DivXAviHomeTheater = "DivX® AVI Home Theater";
        public static string DivXAviPortable = "DivX® AVI Portable";
        public static string DivXAviHandheld = "DivX® AVI Handheld";

        /// <summary>
        /// Registers a group with the manager
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="root">e.g. "Predefined Profiles"</param>
        /// <param name="media">e.g. "Video"</param>
        /// <param name="codecGroup">tha name of the codec group.</param>
        public static void RegisterGroup( CompressionProfileManager manager, string root, string media, string codecGroup, string displayName)
        {
            // Example: root "Predefined Profiles", media "Audio" and codecGroup "MP3" give
            // "Predefined Profiles.Audio.MP3". displayName goes to the manager separately and is
            // not part of the key. Nothing escapes a dot inside a segment, so segments should not
            // contain one.
            string name = String.Format("{0}.{1}.{2}",root, media, codecGroup);
            manager.RegisterGroup(name, displayName);
        }

        /// <summary>
        /// Links a profile with a root namespace, a media type, and a codec family.
        /// Before doing so make sure that the group (codecGroup) you wnat to link with is already
        /// built. See RegisterGroup.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="profileID"></param>
        /// <param name="root"></param>
        /// <param name="media"></param>
        /// <param name="codecGroup"></param>
        public static void Link(CompressionProfileManager manager, Guid profileID, string root, string media, string codecGroup)
        {
            // Same format as RegisterGroup, so the two keys match only when root, media and
            // codecGroup are identical strings. "Audio" and "audio" would give two different
            // names.
            string name = String.Format("{0}.{1}.{2}", root, media, codecGroup);
            manager.RegisterProfileWithGroup(profileID, name);
        }


        /// <summary>
        /// Audio profile with extension "mp3": 192 kbps as current and default bitrate, 16 bits per
        /// sample, 2 channels, 44100 Hz.
        /// </summary>
        public static CompressionProfile CreateMP3(Guid ID,string name)
        {
            CompressionProfile profile = new SmartCompressionProfile(ID, MediaTypes.Audio, new System.Version(1, 0), name, "mp3");
            profile.Add(CompressionProfile.Param_ACodec, MediaSubType.MPEG1AudioPayload);

            // Bitrates throughout are in bits per second, stored as doubles: 192 * 1000.0 is
            // 192000.0.
            profile.Add(CompressionProfile.Param_ABitRate, 192 * 1000.0);
            profile.Add(CompressionProfile.Param_ABitRateDefault, 192 * 1000.0);
            profile.Add(CompressionProfile.Param_ABitsPerSample, 16.0);
            profile.Add(CompressionProfile.Param_AChannels, 2.0);
            profile.Add(CompressionProfile.Param_ASampleRate, 44100.0);
            // The values after the key form the bitrate list: a ParamRange(96000, 256000, 32000)
            // followed by a separate 320000.0 entry above that range.
            profile.Add( CompressionProfile.Param_ABitRateRanges, new ParamRange(96000, 256 * 1000,32000), 320000.0 );
            return profile;
        }

        public static CompressionProfile CreateVCD(Guid ID, string name)
        {
            // frameRate is fixed at 25, so the conditional further down always picks 288. Setting
            // it to 29.97 would pick 240, matching the 29.97 entry in Param_VSizeRanges.
            double frameRate = 25;
            CompressionProfile profile = new SmartCompressionProfile(ID, MediaTypes.Video, new System.Version(1, 0), name, "mpg");
            profile.Add(CompressionProfile.Param_VCodec, MediaSubType.MPEG1VideoCD);
            profile.Add(CompressionProfile.Param_VBitRate, 1150000.0);
            // Average and maximum video bitrate are both 1,150,000, and the bitrate list offers
            // only that value, so this profile leaves no bitrate choice.
            profile.Add(CompressionProfile.Param_VMaxBitRate, 1150000.0);
            profile.Add(CompressionProfile.Param_VBitRateRanges, new object[] { 1150000.0 });
            profile.Add(CompressionProfile.Param_VAspectRatio, new AspectRatio(4.0, 3.0));

            profile.Add( CompressionProfile.Param_VWidth, 352.0);
            profile.Add( CompressionProfile.Param_VHeight, (frameRate == 25) ? 288.0 : 240.0);

            profile.Add( CompressionProfile.Param_VFrameRate, frameRate);
            // Allowed frame rates are 0.0, 25.0 and 29.97; the same list appears in the SVCD, DVD,
            // DVD LP and MPEG4 builders.
            profile.Add(CompressionProfile.Param_VFrameRateRanges, 0.0, 25.0, 29.97);
            // Each FramerateSize pairs a frame rate with the width and height for that rate: 25
            // fps at 352x288 and 29.97 fps at 352x240.
            profile.Add(CompressionProfile.Param_VSizeRanges, new FramerateSize(25, 352, 288), new FramerateSize(29.97, 352, 240));

            profile.Add( CompressionProfile.Param_ACodec, MediaSubType.MPEG1AudioPayload);
            profile.Add( CompressionProfile.Param_ABitRate, 224 * 1000.0);
            return profile;
        }


        public static CompressionProfile CreateSVCD(Guid ID, string name)
        {
            double frameRate = 25;
            CompressionProfile profile = new SmartCompressionProfile(ID, MediaTypes.Video, new System.Version(1, 0), name, "mpg");
            profile.Add(CompressionProfile.Param_VCodec, MediaSubType.MPEG2_SVCD);
            profile.Add(CompressionProfile.Param_VBitRate, 2350000.0);
            // The maximum is 5% above the average: 2,350,000 * 1.05 = 2,467,500 bps.
            profile.Add(CompressionProfile.Param_VMaxBitRate, 2350000.0 * 1.05);
            profile.Add(CompressionProfile.Param_VBitRateRanges, new object[] { 2350000.0 });
            profile.Add(CompressionProfile.Param_VAspectRatio, new AspectRatio(4.0, 3.0));
            profile.Add(CompressionProfile.Param_VWidth, 480.0);
            // Both branches of the conditional are ints, so the cast stores the height as a double
            // like VWidth. With frameRate 25 it is 576.0; with 29.97 it would be 480.0.
            profile.Add(CompressionProfile.Param_VHeight, (double)((frameRate == 25) ? 576 : 480));
            profile.Add(CompressionProfile.Param_VFrameRate, frameRate);

            profile.Add(CompressionProfile.Param_VFrameRateRanges, 0.0, 25.0, 29.97);
            profile.Add(CompressionProfile.Param_VSizeRanges, new FramerateSize(25, 480, 576), new FramerateSize(29.97, 480, 480));

            profile.Add(CompressionProfile.Param_ACodec, MediaSubType.MPEG1AudioPayload);
            profile.Add(CompressionProfile.Param_ABitRate, 192 * 1000.0);

            return profile;
        }


        public static CompressionProfile CreateDVD(Guid ID, string name)
        {
            double frameRate = 25;
            CompressionProfile profile = new SmartCompressionProfile(ID, MediaTypes.Video,new System.Version(1,0), name,"mpg");
            profile.Add(CompressionProfile.Param_VCodec, MediaSubType.MPEG2_DVD);
            profile.Add(CompressionProfile.Param_VBitRate, 6000000.0);
            // 6000000 * 1.05 is computed in double arithmetic, giving 6,300,000 bps as the
            // maximum.
            profile.Add(CompressionProfile.Param_VMaxBitRate, 6000000 * 1.05);
            profile.Add(CompressionProfile.Param_VAspectRatio, new AspectRatio(4.0, 3.0));
            profile.Add(CompressionProfile.Param_VWidth, 720.0);
            profile.Add(CompressionProfile.Param_VHeight, (double)((frameRate == 25) ? 576 : 480));
            profile.Add(CompressionProfile.Param_VFrameRate, frameRate);
            profile.Add(CompressionProfile.Param_VFrameRateRanges, 0.0, 25.0, 29.97);
            profile.Add(CompressionProfile.Param_VSizeRanges, new FramerateSize(25, 720, 576), new FramerateSize(29.97, 720, 480));
            // The range arguments work out to 3.0 * 100000.0 * 10 = 3,000,000, then 8,000,000 and
            // 1,000,000. The range is wrapped in a one-element object array.
            profile.Add(CompressionProfile.Param_VBitRateRanges, new object[] { new ParamRange(3.0 * 100000.0*10 , 8.0 * 100000.0*10 ,1.0*100000.0*10 ) });

            profile.Add(CompressionProfile.Param_ACodec, MediaSubType.MPEG1AudioPayload);
            profile.Add(CompressionProfile.Param_ABitRate, 256 * 1000.0);
            return profile;
        }

        public static CompressionProfile CreateDVDLP(Guid ID, string name)
        {
            double frameRate = 25;
            CompressionProfile profile = new SmartCompressionProfile(ID, MediaTypes.Video,new System.Version(1,0), name,"mpg");
            profile.Add(CompressionProfile.Param_VCodec, MediaSubType.MPEG2_DVDLP);
            profile.Add(CompressionProfile.Param_VBitRate, 3500000.0);
            profile.Add(CompressionProfile.Param_VMaxBitRate, 3500000 * 1.05);
            profile.Add(CompressionProfile.Param_VAspectRatio, new AspectRatio(4.0, 3.0));
            // Half the DVD width (360 instead of 720) at the same heights. The maximum bitrate is
            // 3,500,000 * 1.05 = 3,675,000.
            profile.Add(CompressionProfile.Param_VWidth, 360.0);
            profile.Add(CompressionProfile.Param_VHeight, (double)((frameRate == 25) ? 576 : 480));
            profile.Add(CompressionProfile.Param_VFrameRate, frameRate);
            profile.Add(CompressionProfile.Param_VFrameRateRanges, 0.0, 25.0, 29.97);
            profile.Add(CompressionProfile.Param_VSizeRanges, new FramerateSize(25, 360, 576), new FramerateSize(29.97, 360, 480));
            // Bitrate range from 1,000,000 to 5,000,000 with 500,000 as the third argument.
            profile.Add(CompressionProfile.Param_VBitRateRanges, new object[] { new ParamRange(1000000, 5000000, 500000) });

            profile.Add(CompressionProfile.Param_ACodec, MediaSubType.MPEG1AudioPayload);
            profile.Add(CompressionProfile.Param_ABitRate, 256 * 1000.0);
            return profile;
        }

        public static CompressionProfile CreateMPEG4(Guid ID, string BaseName, AspectRatio Ratio, double Width, double Height,
            double AvgVBitRate, double MaxVBitRate)
        {
            // The name gets the ratio appended using the default formatting of Divident and
            // Divisor. For example, BaseName "MPEG4" with a 4.0:3.0 ratio gives "MPEG4 4:3".
            string name = String.Format("{0} {1}:{2}", BaseName, Ratio.Divident, Ratio.Divisor);
            CompressionProfile profile = new SmartCompressionProfile(ID, MediaTypes.Video, new System.Version(1, 0), name, "mp4");
            profile.Add(CompressionProfile.Param_VCodec, MediaSubType.TBONE_MPEG4_PSP_SP);
            // AvgVBitRate is both the current and the default bitrate. MaxVBitRate is stored as
            // given, with no comparison to the average here.
            profile.Add(CompressionProfile.Param_VBitRate, AvgVBitRate);
            profile.Add(CompressionProfile.Param_VMaxBitRate, MaxVBitRate);
            profile.Add(CompressionProfile.Param_VBitRateDefault, AvgVBitRate);

            // The frame rate is fixed at 25 whatever the arguments. Unlike the DivX builder, no
            // size list is added, so only Width and Height describe the picture size.
            profile.Add(CompressionProfile.Param_VFrameRate, 25.0);
            profile.Add(CompressionProfile.Param_VFrameRateDefault, 25.0);

            profile.Add(CompressionProfile.Param_VAspectRatio, Ratio);

            profile.Add(CompressionProfile.Param_VWidth, Width);
            profile.Add(CompressionProfile.Param_VWidthDefault, Width);

            profile.Add(CompressionProfile.Param_VHeight, Height);
            profile.Add(CompressionProfile.Param_VHeightDefault, Height);

            profile.Add(CompressionProfile.Param_VFrameRateRanges, 0.0, 25.0, 29.97);
            // 1.28 * 1000 * 1000 is 1,280,000, so the range spans 384,000 to 1,280,000 with
            // 128,000 as the third argument.
            profile.Add(CompressionProfile.Param_VBitRateRanges, new object[] { new ParamRange(384.0 * 1000, 1.28 * 1000 * 1000, 128.0 * 1000) });


            profile.Add(CompressionProfile.Param_ACodec, MediaSubType.MPEG4_Audio);
            profile.Add(CompressionProfile.Param_ABitRate, 64.0 * 1000);
            profile.Add(CompressionProfile.Param_ABitRateDefault, 64.0 * 1000);

            return profile;
        }

        /// <summary>
        /// Image profile with JPEG bitmap compression. Sizes goes into Param_ISizeRanges as given,
        /// including when it is null.
        /// </summary>
        public static CompressionProfile CreateJPEG(Guid ID, string BaseName, double Width, double Height, object[] Sizes)
        {
            CompressionProfile profile = new SmartCompressionProfile(ID, MediaTypes.Image, new System.Version(1, 0), BaseName, "jpg");
            profile.Add(CompressionProfile.Param_ICodec, BICompression.BI_JPEG);

            profile.Add(CompressionProfile.Param_IWidth, Width);
            profile.Add(CompressionProfile.Param_IWidthDefault, Width);
            profile.Add(CompressionProfile.Param_IHeight, Height);
            profile.Add(CompressionProfile.Param_IHeightDefault, Height);
            profile.Add(CompressionProfile.Param_ISizeRanges, Sizes);
            // 1.0 sets square pixels, so a width and height from Sizes keep their ratio on
            // display.
            profile.Add(CompressionProfile.Param_IPixelAspectRatio, 1.0);
            return profile;
        }

        /// <summary>
        /// Null FrameRates, BitRates or Sizes and zero aSampleRate or aBitRate each fall back to a
        /// built-in default, or for the sample rate to no entry at all.
        /// </summary>
        public static CompressionProfile CreateDivXAvi(Guid ID, string BaseName, AspectRatio Ratio, double Width, double Height,
            object[] Sizes, double FrameRate, object[] FrameRates, double BitRate, object[] BitRates, double aSampleRate, double aBitRate)
        {
            // Same naming as CreateMPEG4. For example, "DivX® AVI Portable" with ratio 16:9 gives
            // "DivX® AVI Portable 16:9".
            string name = String.Format("{0} {1}:{2}", BaseName, Ratio.Divident, Ratio.Divisor);
            CompressionProfile profile = new SmartCompressionProfile(ID, MediaTypes.Video, new System.Version(1, 0), name, "avi");
            profile.Add(CompressionProfile.Param_VCodec, MediaSubType.TBONE_MPEG4_DIVX_AVI);
            profile.Add(CompressionProfile.Param_VBitRate, BitRate);
            profile.Add(CompressionProfile.Param_VBitRateDefault, BitRate);

            profile.Add(CompressionProfile.Param_VFrameRate, FrameRate);
            profile.Add(CompressionProfile.Param_VFrameRateDefault, FrameRate);

            profile.Add(CompressionProfile.Param_VAspectRatio, Ratio);

            profile.Add(CompressionProfile.Param_VWidth, Width);
            profile.Add(CompressionProfile.Param_VWidthDefault, Width);

            profile.Add(CompressionProfile.Param_VHeight, Height);
            profile.Add(CompressionProfile.Param_VHeightDefault, Height);

            if (FrameRates == null)
            {
                // The default frame-rate list adds 10 and 15 to the 0, 25 and 29.97 used by the
                // MPEG builders.
                profile.Add(CompressionProfile.Param_VFrameRateRanges, 0.0, 10.0, 15.0, 25.0, 29.97);
                          
            }
            else
            {
                profile.Add( CompressionProfile.Param_VFrameRateRanges, FrameRates);
            
            }
            if (BitRates == null)
            {
                // (384 + 128 * 8) * 1000 = 1,408,000, so the default range runs from 384,000 to
                // 1,408,000 with 128,000 as the third argument.
                profile.Add(   CompressionProfile.Param_VBitRateRanges, new object[] { new ParamRange(384.0 * 1000, (384 + 128 * 8) * 1000, 128.0 * 1000) });
            }
            else
            {
                profile.Add( CompressionProfile.Param_VBitRateRanges, BitRates);
            }
            // With no Sizes, a size list comes from the shared tables only for a ratio equal to
            // R4_3 or R16_9. Any other ratio adds no Param_VSizeRanges.
            if (Sizes != null)
            {
                profile.Add(CompressionProfile.Param_VSizeRanges,Sizes);
            }
            else
            {
                if (Ratio == AspectRatio.R4_3)
                {
                    profile.Add(CompressionProfile.Param_VSizeRanges, VideoSizes_4_3);
                }
                else if (Ratio == AspectRatio.R16_9)
                {
                    profile.Add(CompressionProfile.Param_VSizeRanges, VideoSizes_16_9);
                }
            }
 
            profile.Add(CompressionProfile.Param_ACodec, MediaSubType.MPEG1AudioPayload);
            // A sample rate of 0 means none is set, so no Param_ASampleRate entry is added.
            if (aSampleRate != 0)
            {
                profile.Add(CompressionProfile.Param_ASampleRate, aSampleRate);
            }
            // A bitrate of 0 means use the default of 128000 bps, so Param_ABitRate is always
            // added.
            if (aBitRate == 0)
            {
                aBitRate = 128000.0;
            }
            profile.Add(CompressionProfile.Param_ABitRate, aBitRate);
            return profile;
        }


        /// <summary>
        /// Default 4:3 sizes for CreateDivXAvi, largest first: eight entries from 720x576 down to
        /// 220x176. Static field initializers run before any static method of the class is first
        /// used.
        /// </summary>
        public static object[] VideoSizes_4_3 = new object[] {new Size(720,576),
                                                        new Size(720,480),
                                                        new Size(640,480),
                                                        new Size(512,384),
                                                        new Size(368,272),
                                                        new Size(352,288),
                                                        new Size(320,240),
                                                        new Size(220,176)};

        /// <summary>
        /// Default 16:9 sizes for CreateDivXAvi, largest first: seven entries from 720x400 down to
        /// 220x128.
        /// </summary>
        public static object[] VideoSizes_16_9 = new object[] {new Size(720,400),
                                                        new Size(624,352),
                                                        new Size(480,272),
                                                        new Size(480,240),
                                                        new Size(368,208),
                                                        new Size(352,208),
                                                        new Size(220,128)};

    }
}
