namespace WELTETIX.Misc.Media
{
    /// <summary>Modulation of a digital channel (BDA numbering).</summary>
    public enum Modulation
    {
        _DVBSCQPSK = 20,
    }

    /// <summary>Content types the remote-TV web server sends.</summary>
    public static class MimeTypes
    {
        public const string Text_HTML = "text/html";
        public const string Playlist_M3U8 = "application/vnd.apple.mpegurl";
        public const string Video_TS = "video/MP2T";
        public const string Video_IPHONE = Video_TS;
    }
}
