/*
 * Produces video thumbnails keyed by file path. When side-by-side caching is on, CreateImage first
 * loads a ".thumb" file next to the video. Otherwise, or when no such file exists, it asks a
 * lazily created media importer COM object for a bitmap handle and converts it to a frozen
 * BitmapSource. That result goes into the in-memory cache and, when side-by-side caching is on, is
 * written to the ".thumb" file. The importer is released when the worker goes idle or on dispose,
 * and is recreated on next use.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using WELTETIX.WPFCore;
using WELTETIX.QUASL;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.DirectShow.TBone;
using System.IO;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.WPFCoreMedia
{
    public class VideoImageSourceProvider : ImageSourceProvider<string>, IImageSourceProvider<string> 
    {
	    private Dictionary<string, ImageSource> m_Cache = new Dictionary<string, ImageSource>();
	    private MediaImporter m_MediaImporter = null;
	    private Boolean m_IsCacheSideBySideEnabled = false;
    	
        public static String GetThumbFilePath(String path)
	    {
            // The extension is replaced, so "C:\v\clip.mp4" gives "C:\v\clip.thumb". A path
            // without an extension simply gets ".thumb" appended.
            Int32 dotPosition = path.Length - Path.GetExtension(path).Length;
		    return path.Substring(0, dotPosition) + ".thumb";
	    }
    	
	    public Boolean IsCacheSideBySideEnabled
	    {
            get
            {
    		    return m_IsCacheSideBySideEnabled;
    	    }
            set
            {
    		    m_IsCacheSideBySideEnabled = value;
    	    }
	    }
    	
	    private IMediaImporter IMediaImporter
	    {
		    get
		    {
			    if(m_MediaImporter == null)
				    m_MediaImporter = new MediaImporter();
			    return m_MediaImporter as IMediaImporter;
		    }
	    }
    	
	    protected override void Dispose(Boolean isDisposing)
	    {
		    base.Dispose(isDisposing);
		    if(m_MediaImporter != null)
		    {
			    Marshal.ReleaseComObject(m_MediaImporter);
			    m_MediaImporter = null;
		    }
	    }
    	
	    protected override ImageSource GetCachedImage(String key, Boolean isAsync)
	    {
		    ImageSource bitmap;
		    if(m_Cache.TryGetValue(key, out bitmap))
			    return bitmap;
            return null;
	    }
    	
	    protected override ImageSource CreateImage(String path, Boolean isAsync)
	    {
    		
		    Size size = ImageSize;
		    // 0 means no limit: the decode sizes are set only for values above 0. With the default
		    // ImageSize of 0 by 256, only the height is bounded.
		    UInt32 maxWidth = (UInt32)(size.Width);
		    UInt32 maxHeight = (UInt32)(ImageSize.Height);
    		
		    String thumbPath = null;
		    if(IsCacheSideBySideEnabled)
		    {
			    thumbPath = GetThumbFilePath(path);
			    try
			    {
				    if(File.Exists(thumbPath))
				    {
					    BitmapImage bitmap = new BitmapImage();
					    bitmap.BeginInit();
					    bitmap.UriSource = new Uri(thumbPath);
					    // OnLoad reads the whole file during EndInit, so the file is not held open
					    // afterwards.
					    bitmap.CacheOption = BitmapCacheOption.OnLoad;
					    bitmap.CreateOptions = BitmapCreateOptions.None;
    					
					    if (maxWidth > 0)
						    bitmap.DecodePixelWidth = (Int32)maxWidth;
					    if (maxHeight > 0)
						    bitmap.DecodePixelHeight = (Int32)maxHeight;
    					
					    bitmap.EndInit();
					    // Freezing lets an image built on the worker thread be used by the UI
					    // thread.
					    bitmap.Freeze();
					    // Images loaded from the thumb file are not added to m_Cache, so each
					    // request reads the file again.
					    return bitmap;	
				    }
			    }
			    catch(Exception ex)
			    {
				    // A failed thumb read is logged and falls through to the importer.
				    PTrace.DERR(ex.ToString());
			    }
		    }
    		
		    BitmapSource bs = null;
    		
		    try
		    {
			    // The importer receives the same bounds as the file path above.
			    IntPtr hbitmap = IMediaImporter.GetThumbnail(path, maxWidth, maxHeight);
			    if(hbitmap != IntPtr.Zero)
				    bs = Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			
			    if(bs != null)
			    {
				    bs.Freeze();
				    m_Cache.Add(path, bs);
        			
        			if(IsCacheSideBySideEnabled)
				    {
					    // Writes PNG data under the ".thumb" name, which the BitmapImage branch
					    // above reads back on later requests.
					    FileStream fs = new FileStream(thumbPath, FileMode.Create);
					    PngBitmapEncoder encoder = new PngBitmapEncoder();
					    encoder.Frames.Add(BitmapFrame.Create(bs));
					    encoder.Save(fs);
					    fs.Dispose();
				    }
			
			    }
		    }
		    catch(Exception ex)
		    {
			    PTrace.DERR(ex.ToString());
		    }
		    // The result is null if no handle was returned or any step before the conversion
		    // threw.
		    return bs;
	    }
    	
    	
	    protected override void WorkerBecameIdle()
	    {
		    // Called on the worker thread under the queue lock, so the COM object is released on
		    // the thread that used it.
		    if(m_MediaImporter != null)
		    {
			    Marshal.ReleaseComObject(m_MediaImporter);
			    m_MediaImporter = null;
            }
	    }
    	
    }
}
