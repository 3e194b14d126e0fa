/*
 * Maps file name extensions to MIME type strings through a case-insensitive table, falling back to
 * application/octet-stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WELTETIX.Misc.Util
{
    public static class MimeTypes
    {
        public const string Text_HTML = "text/html";
        public const string Video_IPHONE = "video/mp4";
        public const string Video_TS = "video/MP2T";
        public const string Playlist_M3U8 = "application/vnd.apple.mpegurl";
    }

    public static class MimeTypeHelper
    {
        /// <summary>
        /// Keys include the leading dot because Path.GetExtension returns it; OrdinalIgnoreCase
        /// lets ".MP4" find the ".mp4" entry.
        /// </summary>
        private static readonly Dictionary<string, string> s_Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".htm", MimeTypes.Text_HTML }, { ".html", MimeTypes.Text_HTML }, { ".css", "text/css" }, { ".js", "application/javascript" },
            { ".txt", "text/plain" }, { ".xml", "text/xml" }, { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" }, { ".ico", "image/x-icon" }, { ".mp4", MimeTypes.Video_IPHONE }, { ".m4v", MimeTypes.Video_IPHONE },
            { ".ts", MimeTypes.Video_TS }, { ".m3u8", MimeTypes.Playlist_M3U8 },
        };

        /// <summary>The MIME type for a file name's extension; application/octet-stream when unknown.</summary>
        public static string GetMimeTypeFromExtension(string fileName)
        {
            string type;
            // A null name is treated as empty; a name without an extension yields "" and so the
            // fallback type.
            return s_Types.TryGetValue(Path.GetExtension(fileName ?? ""), out type) ? type : "application/octet-stream";
        }
    }
}
