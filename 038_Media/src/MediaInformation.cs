/*
 * Defines plain media description types. Shared aspect-ratio and frame-rate constants are Fraction
 * values, and the video, audio and text information classes are settable property bags whose
 * constructors set empty or undefined defaults.
 */
using System;
using WELTETIX.Misc.Util;

namespace WELTETIX.Misc.Media
{
    #region AspectRatio

    public abstract class AspectRatio
    {
        #region Public Constants

        /// <summary>
        /// 1000:1 stands for an unknown aspect ratio, kept apart from Automatic.
        /// </summary>
        public static Fraction Unknown = new Fraction(1000, 1);

        public static Fraction Automatic = new Fraction(0);

        public static Fraction _4_3 = new Fraction(4, 3);

        public static Fraction _16_9 = new Fraction(16, 9);

        public static Fraction _21_9 = new Fraction(21, 9);

        #endregion
        protected AspectRatio() {}
    }

    #endregion

    #region FrameRate

    public abstract class FrameRate
    {
        #region Public Constants

        /// <summary>
        /// 30000/1001 is about 29.97 frames per second.
        /// </summary>
        public static Fraction NTSC = new Fraction(30000, 1001);

        public static Fraction PAL = new Fraction(25);

        #endregion
        protected FrameRate() {}
    }

    #endregion

    #region VideoInformation

    public class VideoInformation : IVideoInformation
    {
        #region Public Methods

        /// <summary>
        /// Starts from empty or zero values, so a consumer can tell unset fields from detected
        /// ones.
        /// </summary>
        public VideoInformation()
        {
            this.Size = System.Drawing.Size.Empty;
            this.Bitrate = 0;
            this.Framerate = Fraction.Empty;
            this.AspectRatio = Fraction.Empty;
            this.Format = PreviewFormat.Undefined;
        }

        public virtual System.Drawing.Size Size { get; set; }
        public virtual int Bitrate { get; set; }
        public virtual Fraction Framerate { get; set; }
        public virtual Fraction AspectRatio { get; set; }
        public virtual PreviewFormat Format { get; set; }

        #endregion
    }

    #endregion

    #region AudioInformation

    /// <summary>
    /// Audio information which may be contained in the program stream...
    /// </summary>
    public class AudioInformation : IAudioInformation
    {
        #region Public Methods

        public AudioInformation()
        {
            this.Bitrate = 0;
            this.Channels = 0;
            this.Language = string.Empty;
            this.SampleRate = 0;
            this.Type = AudioType.Undefined;
            this.Format = AudioFormat.Undefined;
        }

        public int SampleRate { get; set; }
        public int Bitrate { get; set; }
        public int Channels { get; set; }
        public string Language { get; set; }
        public AudioType Type { get; set; }
        public AudioFormat Format { get; set; }

        #endregion
    }

    #endregion

    #region TextInformation

    public class TextInformation : ITextInformation
    {
        #region Public Methods

        public TextInformation()
        {
            this.Language = string.Empty;
        }

        public string Language { get; set; }

        #endregion  
    }

    #endregion
}
