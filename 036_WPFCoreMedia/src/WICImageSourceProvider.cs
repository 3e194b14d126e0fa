/*
 * Loads image files through WPF's BitmapImage, decoded to the bounds in ImageSize, and keeps every
 * image that loads in a dictionary. GetCachedImage checks that dictionary before CreateImage is
 * tried.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WELTETIX.WPFCore;
using WELTETIX.QUASL;

namespace WELTETIX.WPFCoreMedia
{
    public class WICImageSourceProvider : ImageSourceProvider<string>, IImageSourceProvider<string> 
    {
	    private Dictionary<string, ImageSource> m_Cache = new Dictionary<string, ImageSource>();

	    protected override ImageSource GetCachedImage(string key, Boolean isAsync)
	    {
		    ImageSource bitmap;
		    if(m_Cache.TryGetValue(key, out bitmap))
			    return bitmap;
            return null;
	    }

	    protected override ImageSource CreateImage(string key, Boolean isAsync)
	    {
    	    BitmapImage bmp = null;
    		
		    try
		    {
			    Size size = ImageSize;
			    bmp = new BitmapImage();
			    bmp.BeginInit();
			    // The key must parse as an absolute URI. Any failure is logged, returns null and
			    // is not cached, so the next request tries again.
			    bmp.UriSource = new Uri(key);
			    bmp.CacheOption = BitmapCacheOption.OnLoad;
    			
			    bmp.CreateOptions = BitmapCreateOptions.None;
    			
			    // A dimension of 0 or below is left unset. When only one is set, WPF scales the
			    // other to keep the aspect ratio.
			    if(size.Width > 0)
				    bmp.DecodePixelWidth = (int)size.Width;
			    if(size.Height > 0)
				    bmp.DecodePixelHeight = (int)size.Height;
    			
			    bmp.EndInit();
			    // Frozen so an image decoded on the worker thread can be used on the UI thread.
			    bmp.Freeze();
    			
			    m_Cache.Add(key, bmp);
		    }
		    catch(Exception ex)
		    {
			    PTrace.DERR(ex.ToString());
			    bmp = null;
		    }
    		
    		
		    return bmp;
	    }
    }
}
