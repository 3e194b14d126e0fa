using System;

namespace WELTETIX.Misc.Media
{
    #region AudioFormat

    /// <summary>
    /// Indicates the <see cref="AudioInformation"/> format
    /// </summary>
    public enum AudioFormat
    {
        Undefined = 0x00,
        Analog,
        Ac3,
        Mpeg2,
        EAc3,
        /// <summary>
        /// PCM is pinned to 5, so Pcm51channel through Dts keep 6 to 9 whatever is inserted above
        /// it.
        /// </summary>
        PCM = 5, Pcm51channel, MPEG1L3, AAC, Dts,
    /// <summary>
    /// Aliases share the value of their target, so ToString on such a value may return any of the
    /// names.
    /// </summary>
    NotAvailable = Undefined, AC3 = Ac3, Dolby = Ac3, DolbyDigital = Ac3, EAC3 = EAc3, Ac3Plus = EAc3, MPG = Mpeg2, Mpeg = Mpeg2, MPEG1L2 = Mpeg2,
    Pcm20channel = PCM, Stereo = PCM
    }

    #endregion

    #region AudioType

    /// <summary>
    /// Indicates the <see cref="AudioInformation"/> type
    /// </summary>
    public enum AudioType
    {
        Undefined = 0,
        CleanEffects,
        HearingImpaired,
        VisualImpairedComments,
        NotAvailable = Undefined
    }

    #endregion

    #region BinaryConvolutionCodeRate

    /// <summary>
    /// Identifies "Reed Solomon" forward error correction used in various DVB specifications.
    /// </summary>
    public enum BinaryConvolutionCodeRate
    {
        /// <summary>
        /// Numbering starts at -1, so RateNotDefined is 0, Rate_1_2 is 1 and RateMax is 15;
        /// reordering changes the stored values.
        /// </summary>
        RateNotSet = -1,
        RateNotDefined,
        Rate_1_2,
        Rate_2_3,
        Rate_3_4,
        Rate_3_5,
        Rate_4_5,
        Rate_5_6,
        Rate_5_11,
        Rate_7_8,
        Rate_1_4,
        Rate_1_3,
        Rate_2_5,
        Rate_6_7,
        Rate_8_9,
        Rate_9_10,
        RateMax,
    }

    #endregion

    # region DisplayMode

    public enum DisplayMode
    {
        Automatic = 0, // stay undefined even if no 4:3 display connected
        Forced_4_3,
        Forced_16_9,
        Zoomed_16_9,
        Zoomed_21_9,
        Normal = Automatic, FullDisplay = Automatic, Letterbox = Forced_4_3, FitInHeight = Forced_4_3, Stretch = Forced_16_9, FitInWidth = Forced_16_9,
    Zoom = Zoomed_16_9, FillScreen = Zoomed_16_9, PanScan = Zoomed_21_9, UW = Zoomed_21_9
    }

    #endregion

    #region DVResolution

    /// <summary> Resolution for DVFrame buffers to be returned. </summary>
    public enum DVResolution
    {
        /// <summary> full digital video resolution -- 720 x 480 </summary>
        Full = 1000,
    	/// <summary> half resolution (360 x [240 or 288]) (bob filtered) </summary>
        Half = 1001,
    	/// <summary> quarter resolution (180 x [120 or 144]) (low pass filtered) </summary>
        Quarter = 1002,
    	/// <summary> DC resolution (90 x [60 or 72]) (not filtered) </summary>
      	DC = 1003, 
        /// <summary>
        /// Auto is 0 and sits outside the 1000 to 1004 range of the frame resolutions.
        /// </summary>
        Auto = 0, ZoomQuarter = 1004
    };

    #endregion
}
