/*
 * Supplies subtitle streams for a channel. CreateStreamCollection makes an empty StreamList bound
 * to the Subtitle logical type. CreateStream builds a SubtitleStream only for stream types that
 * map to Subtitle; it returns null for other types, and also after logging an exception. The
 * nested SubtitleStream adds the subtitle type, subtitle page, ancillary page and language code to
 * the common fields that the MediaStream constructor reads.
 */
using WELTETIX.Misc.Media;
using System.Collections;

namespace WELTETIX.TV.PvrManager
{

    /// <summary>
    /// Stream collections have to respect the 
    /// ICollection/IEnumerable interface!
    /// </summary>
    internal class SubtitleStreamInfo : IStreamInfo
    {
        public IList CreateStreamCollection(PvrChannelObj o)
        {
            return new StreamList<ISubtitleStream>(o, MediaStream.LogicalType.Subtitle);
        }

        public IMediaStream CreateStream(IGetSetParamDispWrapper pvrstream, Interop.TaldeVel._MediaStreamType type)
        {
            try
            {
                MediaStream.LogicalType ltype = MediaStream.GetLogicalType(type);
                if (ltype == MediaStream.LogicalType.Subtitle)
                {
                    return new SubtitleStream(pvrstream, type);
                }
            }
            catch (System.Exception ex)
            {
                WELTETIX.QUASL.PTrace.DERR(ex.Message);
            }

            return null;
        }

        private class SubtitleStream : MediaStream, ISubtitleStream
        {
            /// <summary>
            /// The base constructor runs first, so the Pid and Id are already read. The four extra
            /// properties are read once here and never refreshed.
            /// </summary>
            public SubtitleStream(IGetSetParamDispWrapper pvrstream, Interop.TaldeVel._MediaStreamType type) 
                : base(pvrstream, type)
            {
                m_SubtitleType = (SubtitleType)pvrstream.GetLong((int)Interop.TaldeVel._MediaStreamProperty.propMediaStreamSubtitleType);
                m_SubtitlePage = pvrstream.GetLong((int)Interop.TaldeVel._MediaStreamProperty.propMediaStreamSubtitlePage);
                m_AncillaryPage = pvrstream.GetLong((int)Interop.TaldeVel._MediaStreamProperty.propMediaStreamAncillaryPage);
                // Decoded by the shared helper, so a code of 0 gives an empty string.
                m_LanguageCode = MediaStream.GetLanguageCodeString(pvrstream);
            }

            public string LanguageCode
            {
                get { return m_LanguageCode; }
            }

            public SubtitleType SubtitleType
            {
                get { return m_SubtitleType; }
            }

            public int SubtitlePage
            {
                get { return m_SubtitlePage; }
            }

            public int AncillaryPage
            {
                get { return m_AncillaryPage; }
            }

            private string m_LanguageCode;
            private SubtitleType m_SubtitleType;
            private int m_SubtitlePage;
            private int m_AncillaryPage;
        }
    }
}
