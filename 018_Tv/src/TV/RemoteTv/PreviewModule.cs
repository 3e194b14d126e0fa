/*
 * Answers a channel preview request with an HLS playlist from a transcoder kept in the HTTP
 * session. The first request of a session creates and enables the transcoder under a lock on the
 * session, stores it there and hooks its Deinit to the session being cleared. Each request then
 * calls Init against the current request and either sends the playlist uncached or redirects to
 * the error page.
 */
using HttpServer;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;

namespace WELTETIX.TV.RemoteTv
{
    /// <summary>/iTVCenter/Preview?channel=&amp;preset=: starts the session's transcoder on the channel and answers its HLS playlist.</summary>
    internal class PreviewModule : BaseModule
    {
        public PreviewModule(IIPhoneWebServerManager parent)
            : base(parent)
        {
        }

        protected override string UriPath
        {
            get { return TvUriPath.ChannelPreview; }
        }

        protected override bool OnProcess(IHttpRequest request, IHttpResponse response, IHttpSession session)
        {
            SessionTranscoder transcoder;
            lock (session)
            {
                transcoder = session[TvSessionParam.Transcoder] as SessionTranscoder;
                if (transcoder == null)
                {
                    transcoder = new SessionTranscoder(Parent, session, Parent);
                    // Enable runs only when the session has no transcoder yet; later requests
                    // reuse the stored one and never call Enable again, whatever their query
                    // string holds.
                    transcoder.Enable(request.QueryString[TvUriPath.ParamName].Value);
                    session[TvSessionParam.Transcoder] = transcoder;
                    // The delegate captures the local, so exactly the transcoder created here is
                    // deinitialized when the session is cleared.
                    session.BeforeClear += delegate { transcoder.Deinit(); };
                }
            }

            TvError error = transcoder.Init(request, response);
            byte[] playlist = error == TvError.NoError ? transcoder.GetPlaylist() : null;
            if (playlist == null)
            {
                // A successful Init that yields no playlist is still a failure, reported as
                // m3uFailed; any other Init error is passed on unchanged.
                response.Redirect(TvUriPath.UriError(error == TvError.NoError ? TvError.m3uFailed : error));
                return true;
            }

            response.AddHeader("Cache-Control", "no-cache");
            return SendBuffer(request, response, playlist, playlist.Length, MimeTypes.Playlist_M3U8);
        }
    }
}
