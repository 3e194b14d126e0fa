// WELTETIX.Misc.DirectShow.TBone: the TBone media engine's converter and importer interfaces, its coclass
// interfaces and parameter ids, over the WELTETIX.Misc.DirectShow types.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace WELTETIX.Misc.DirectShow.TBone
{
    /// <summary>
    /// Dual interface, so declaration order after the IDispatch slots is the vtable order. DispIds
    /// must match the engine's.
    /// </summary>
    [ComImport, Guid("CD4A1CD3-A90C-4A81-B4A9-8FABEEC65CB2"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IMediaConverter
    {
        [DispId(1)] void BeginSetup();
        [DispId(2)] void EndSetup();
        [DispId(3)] uint AddSource([In, MarshalAs(UnmanagedType.LPWStr)] string pszSourceName);
        /// <summary>
        /// pmt is a class, so the native side receives an AM_MEDIA_TYPE pointer.
        /// </summary>
        [DispId(4)] void AddSink([In, MarshalAs(UnmanagedType.LPWStr)] string pszDestName, [In] AMMediaType pmt);
        [DispId(5)] [return: MarshalAs(UnmanagedType.Interface)] IAMStreamSelect GetStreamSelection([In] uint uSrcIdx);
    }

    [ComImport, Guid("98A80FF0-D212-419E-8E6A-6E89C6634631"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IMediaImporter
    {
        /// <summary>
        /// pmtMajor is [In, Out], so fields the engine fills are copied back into the caller's
        /// object. The ref parameters are read and written.
        /// </summary>
        [DispId(1)]
        void GetMediaInfo([In, MarshalAs(UnmanagedType.LPWStr)] string pszMediaFile, [In, Out] AMMediaType pmtMajor, ref long pPlaybackDuration,
            [MarshalAs(UnmanagedType.Interface)] ref IAMStreamSelect ppEnumSubStreams, [MarshalAs(UnmanagedType.Interface)] ref IParameters ppDrmParams);
        [DispId(2)] [return: MarshalAs(UnmanagedType.Interface)] IStream OpenStream([In, MarshalAs(UnmanagedType.LPWStr)] string pszMediaFile);
        [DispId(3)] IntPtr GetThumbnail([In, MarshalAs(UnmanagedType.LPWStr)] string pszMediaFile, [In] uint uWidth, [In] uint uHeight);
    }

    /// <summary>
    /// The same GUID as IMediaConverter plus CoClass makes new MediaConverter() create a
    /// MediaConverterClass.
    /// </summary>
    [ComImport, Guid("CD4A1CD3-A90C-4A81-B4A9-8FABEEC65CB2"), CoClass(typeof(MediaConverterClass))]
    public interface MediaConverter : IMediaConverter { }

    [ComImport, Guid("98A80FF0-D212-419E-8E6A-6E89C6634631"), CoClass(typeof(MediaImporterClass))]
    public interface MediaImporter : IMediaImporter { }

    [ComImport, Guid("DA11C998-8C20-4EF7-891E-E305DCAE1D5D"), CoClass(typeof(MediaPlayerClass))]
    public interface MediaPlayer : IMediaPlayer { }

    // The TBone engine's parameter ids (IParameters.Get/SetParameter).
    public enum AVParameters
    {
        TBONE_PARAM_TITLE = 0,
        TBONE_PARAM_VIDEO_MAX_BIT_RATE = 9,
        TBONE_PARAM_VIDEO_BIT_RATE = 10,
        TBONE_PARAM_ENCODE_FPS = 11,
        TBONE_PARAM_WIDTH = 12,
        TBONE_PARAM_HEIGHT = 13,
        TBONE_PARAM_ASPECT_RATIO = 16,
        TBONE_PARAM_AUDIO_BIT_RATE = 4101
    }
}
