/*
 * Wraps a creatable COM class, identified by its Guid, that works on media files named by path.
 * GetMediaInfo reports a file's major media type, duration, sub-stream selector and a parameter
 * object. OpenStream hands back the file as this assembly's IStream, and GetThumbnail takes the
 * same path plus a size. Each method is an extern stub forwarded to the native object, and each
 * passes the path as a null-terminated UTF-16 string.
 */
namespace WELTETIX.TBone
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///MediaImporterClass
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(2)))]
    [System.Runtime.InteropServices.GuidAttribute("F80A45C1-C49D-4730-978D-48C605E57A4E")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public class MediaImporterClass : WELTETIX.TBone.IMediaImporter, WELTETIX.TBone.MediaImporter
    {
        
        /// <summary>
        /// All five results are out parameters. pmtMajor and pPlaybackDuration are copied back by
        /// value, while ppEnumSubStreams and ppDrmParams arrive as COM interface references that
        /// the caller then holds.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        public virtual extern void GetMediaInfo([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszMediaFile, out WELTETIX.TBone._AMMediaType pmtMajor, out long pPlaybackDuration, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] out WELTETIX.TBone.IAMStreamSelect ppEnumSubStreams, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] out WELTETIX.TBone.IParameters ppDrmParams);
        
        /// <summary>
        /// The full name makes clear this is the assembly's own IStream, not the ComTypes type of
        /// the same name imported above.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern WELTETIX.TBone.IStream OpenStream([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszMediaFile);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        public virtual extern System.Int32 GetThumbnail([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszMediaFile, [System.Runtime.InteropServices.InAttribute()] uint uWidth, [System.Runtime.InteropServices.InAttribute()] uint uHeight);
    }
}
