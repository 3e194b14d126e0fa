/*
 * Wraps a creatable COM class, identified by its Guid, whose extern stubs the runtime forwards to
 * the native object. Besides its own interfaces it implements ISnapshot, so the same instance can
 * be cast to ISnapshot to request a thumbnail. RenderFileInGraph takes its graph builder from the
 * caller.
 */
namespace WELTETIX.TBone
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///MediaPlayerClass
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(2)))]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.GuidAttribute("3A725D61-C4D6-4D1F-8FC8-6E492ED3246F")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public class MediaPlayerClass : WELTETIX.TBone.IMediaPlayer, WELTETIX.TBone.MediaPlayer, WELTETIX.TBone.ISnapshot
    {
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern WELTETIX.TBone.IAMStreamSelect GetStreamSelection();
        
        /// <summary>
        /// FileName is marshalled as a BSTR, unlike the LPWStr paths used by the importer and
        /// converter, so the native side receives a length-prefixed string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        public virtual extern void RenderFileInGraph([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] WELTETIX.TBone.IGraphBuilder pGraphBuilder, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName);
        
        /// <summary>
        /// Implements ISnapshot.GetThumbnail with the same parameters and Int32 result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern System.Int32 GetThumbnail([System.Runtime.InteropServices.InAttribute()] uint uWidth, [System.Runtime.InteropServices.InAttribute()] uint uHeight);
    }
}
