/*
 * Supplies audio streams for a channel. CreateStreamCollection makes an empty StreamList typed for
 * IAudioStream and bound to the Audio logical type. CreateStream turns one stream's property
 * wrapper into an AudioStream only when its media type maps to Audio. The nested AudioStream lets
 * the MediaStream constructor read the common fields, then adds the audio type and the language
 * code.
 */
using WELTETIX.Misc.Media;
using System.Collections;

namespace WELTETIX.TV.PvrManager
{

    /// <summary>
    /// Stream collections have to respect the 
    /// ICollection/IEnumerable interface!
    /// </summary>

    internal class AudioStreamInfo : IStreamInfo
    {
        public IList CreateStreamCollection(PvrChannelObj o)
        {
            return new StreamList<IAudioStream>(o, MediaStream.LogicalType.Audio);
        }

        public IMediaStream CreateStream(IGetSetParamDispWrapper pvrstream, Interop.TaldeVel._MediaStreamType type)
        {
            // Any exception while reading properties is logged and swallowed, so callers get null
            // just as they do for a non-audio type.
            try
            {
                MediaStream.LogicalType ltype = MediaStream.GetLogicalType(type);
                if (ltype == MediaStream.LogicalType.Audio)
                {
                    return new AudioStream(pvrstream, type);
                }
            }
            catch (System.Exception ex)
            {
                WELTETIX.QUASL.PTrace.DERR(ex.Message);
            }
            return null;
        }

        private class AudioStream : MediaStream, IAudioStream
        {
            public AudioStream(IGetSetParamDispWrapper pvrstream, Interop.TaldeVel._MediaStreamType type) 
                : base(pvrstream, type)
            {
                m_AudioType = (AudioType)pvrstream.GetLong((int)Interop.TaldeVel._MediaStreamProperty.propMediaStreamAudioType);
                m_LanguageCode = MediaStream.GetLanguageCodeString(pvrstream);
            }
            public AudioType AudioType
            {
                get { return m_AudioType; }
            }
            public string LanguageCode
            {
                get { return m_LanguageCode; }
            }

            private AudioType m_AudioType;
            private string m_LanguageCode;
        }
    }
}
