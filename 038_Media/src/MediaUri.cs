/*
 * Builds and normalizes the URL paths of the web interface. Every page path is a static string
 * under the virtual root. The helpers strip a URL down to its path, compare it with known pages
 * without regard to case, and turn a page path into a short title.
 */
using System;

namespace WELTETIX.Misc.Media
{
    #region TvUriPath
    
    /// <summary>
    /// iTVCenter uri helper class.
    /// </summary>
    public class TvUriPath
    {
        #region Public Constants
        
        // iTVCenter virtual root path 
        public static string Path = "/iTVCenter";    
        // Url path descriptors (filenames).
        public static string Home = Path + "/Home.aspx";
        /// <summary>
        /// These values are computed once from Path when the type is initialized, so later changing
        /// Path does not update them.
        /// </summary>
        public static string ChannelsGet = Path + "/LiveTV.aspx";
        public static string ChannelPreview = Path + "/Preview";
        public static string ChannelStream = Path + "/Stream";
        public static string Error = Path + "/Error.aspx";
        public static string GalleryGet = Path + "/Gallery.aspx";
        public static string Login = Path + "/Login.aspx";
        public static string Settings = Path + "/Settings.aspx";
        public static string JavaScript = Path + "/js";
        public static string Progress = Path + "/Progress.aspx";
        public static string Resource = Path + "/Resource";
        public static string Temp = Path + "/temp";
        public static string Themes = Path + "/App_Themes";
        // Default folder
        public static string Default = ChannelsGet;
        
        // Parameter keywords used in iTVCenter scripts.
        public static string ParamChannel = "channel";
        public static string ParamList = "list";
        public static string ParamPreset = "preset";
        public static string ParamOffset = "o";
        public static string ParamLength = "s";
        public static string ParamCode = "code";
        public static string ParamOriginalRequest = "request";
        public static string ParamType = "type";
        public static string ParamName = "name";
        public static string ParamID = "id";
        
        #endregion
        
        #region Static Methods
        
        /// <summary>
        /// Appends "?code=" and the error as string.Format renders it.
        /// </summary>
        public static string UriError(TvError error)
        {
            return Error + string.Format("?{0}={1}", ParamCode, error);
        }
        
        public static bool IsMasterPage(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return false;
            }
            
            // Normalizing
            uri = Uri2FilePath(uri);
            
            return 
                string.Compare(uri, TvUriPath.Home, true) == 0 ||
                string.Compare(uri, TvUriPath.ChannelsGet, true) == 0 ||
                string.Compare(uri, TvUriPath.GalleryGet, true) == 0 ||
                0 == string.Compare(uri, TvUriPath.Settings, true);
        }
        
        /// <summary>
        /// Only the live TV and gallery pages count here.
        /// </summary>
        public static bool IsTopPage(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return false;
            }
            
            // Normalizing
            uri = Uri2FilePath(uri);
            
            return
                string.Compare(uri, TvUriPath.ChannelsGet, true) == 0 ||
                0 == string.Compare(uri, TvUriPath.GalleryGet, true);
        }
        
        public static string Uri2FilePath(string uri)
        {
            if (!string.IsNullOrEmpty(uri))
            {
                // Strip parameters
                int index = uri.IndexOf('?');
                if (index >= 0)
                {
                    uri = uri.Substring(0, index);
                }
                if (uri.ToLower().StartsWith("http://"))
                {
                    uri = uri.Substring(7);
                    int slash = uri.IndexOf('/');
                    if (slash >= 0)
                    {
                        uri = uri.Substring(slash);
                    }
                }
            }
            
            return uri;
        }
        
        /// <summary>
        /// Example: "/iTVCenter/LiveTV.aspx" gives "LiveTV". The root prefix is matched with case.
        /// </summary>
        public static string Uri2PageTitle(string uri)
        {
            uri = Uri2FilePath(uri);
            if (!string.IsNullOrEmpty(uri))
            {
                if (uri.StartsWith(TvUriPath.Path))
                {
                    // Also skips the slash after the root. Math.Min handles "/iTVCenter" alone,
                    // which yields an empty title.
                    uri = uri.Substring(Math.Min(TvUriPath.Path.Length + 1, uri.Length));
                }
                int dot = uri.LastIndexOf('.');
                // dot > 0 keeps a leading dot, so ".x" stays unchanged.
                if (dot > 0)
                {
                    uri = uri.Substring(0, dot);
                }
            }
            
            return uri;
        }
        
        #endregion
    }
    
    #endregion
}
