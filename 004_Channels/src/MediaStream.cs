/*
 * Wraps one stream of a channel, read once from a property wrapper at construction, and maps each
 * concrete stream type onto a logical kind. Subclasses use the constructor to read the shared Id,
 * scrambled flag, Pid and teletext type. They use the static helpers to get the logical type and
 * the language code. Equality and hashing rest on Pid and Type only, so two objects read from the
 * same stream compare equal.
 */
using System;
using WELTETIX.Misc.Media;
using Interop.TaldeVel;

namespace WELTETIX.TV.PvrManager
{
    internal class MediaStream : IMediaStream
    {
        public enum LogicalType
        {
            Unknown = 0,
            Audio = 1,
            Video = 2,
            Teletext = 3,
            Subtitle = 4,
        }

        public MediaStream(IGetSetParamDispWrapper pvrstream, _MediaStreamType type)
        {
            m_Type = type;
            m_Id = pvrstream.GetLong((int)_MediaStreamProperty.propMediaStreamId);
            m_bScrambled = (pvrstream.GetLong((int)_MediaStreamProperty.propMediaStreamScrambled) != 0);

            // MPEG audio reads only the Pid; the other listed types also read the teletext type.
            // Any type not listed keeps Pid 0 and the default teletext type.
            switch (m_Type)
            {
                case _MediaStreamType.StreamTypeAudioMpeg:
                    m_Pid = pvrstream.GetLong((int)_MediaStreamProperty.propMediaStreamPid);
                    break;

                case _MediaStreamType.StreamTypeVideoMpeg1:
                case _MediaStreamType.StreamTypeVideoMpeg2:
                case _MediaStreamType.StreamTypeVideoMpeg4:
                case _MediaStreamType.StreamTypeVideoH264:
                case _MediaStreamType.StreamTypeAudioAc3:
                case _MediaStreamType.StreamTypeAudioLpcm:
                case _MediaStreamType.StreamTypeTeletextBbc:
                case _MediaStreamType.StreamTypeTeletextEbu:
                case _MediaStreamType.StreamTypeSubtitleDvb:
                case _MediaStreamType.StreamTypeSubtitleBitmap:
                case _MediaStreamType.StreamTypeAudioDtsHd:
                    m_Pid = pvrstream.GetLong((int)_MediaStreamProperty.propMediaStreamPid);
                    m_TeletextType = (TeletextType)pvrstream.GetLong((int)_MediaStreamProperty.propMediaStreamTeletextType);
                    break;
            }
        }

        public override bool Equals(object obj)
        {
            MediaStream stream = obj as MediaStream;
            if (stream == null)
                return false;

            // Id and the scrambled flag are ignored, so streams with the same Pid and type are
            // equal even when their Ids differ.
            return (this.Pid == stream.Pid) && (this.Type == stream.Type);
        }

        public override int GetHashCode()
        {
            // For example, Pid 256 with a type whose value is 2 hashes to 258; equal streams
            // always hash alike.
            return this.Pid ^(int)this.Type;
        }

        public override string ToString()
        {
            return string.Format("{0} pid={1}", Enum.GetName(typeof(_MediaStreamType), this.Type), Pid);
        }

        public static LogicalType GetLogicalType(_MediaStreamType type)
        {
            switch (type)
            {
                case _MediaStreamType.StreamTypeAudioMpeg:
                case _MediaStreamType.StreamTypeAudioAc3:
                case _MediaStreamType.StreamTypeAudioLpcm:
                case _MediaStreamType.StreamTypeAudioDtsHd:
                    return LogicalType.Audio;

                case _MediaStreamType.StreamTypeVideoMpeg1:
                case _MediaStreamType.StreamTypeVideoMpeg2:
                case _MediaStreamType.StreamTypeVideoMpeg4:
                case _MediaStreamType.StreamTypeVideoH264:
                    return LogicalType.Video;

                case _MediaStreamType.StreamTypeTeletextBbc:
                case _MediaStreamType.StreamTypeTeletextEbu:
                    return LogicalType.Teletext;

                case _MediaStreamType.StreamTypeSubtitleDvb:
                case _MediaStreamType.StreamTypeSubtitleBitmap:
                    return LogicalType.Subtitle;
            }
            // Any type not listed above, including values outside the enum, maps to Unknown.
            return LogicalType.Unknown;
        }

        public static string GetLanguageCodeString(IGetSetParamDispWrapper pvrstream)
        {
            string language = string.Empty;

            int il = pvrstream.GetLong((int)_MediaStreamProperty.propMediaStreamLanguageCode);
            // Takes up to three bytes, lowest first, and prepends each one, so the highest of the
            // three ends up first: 0x656E67 gives "g", then "ng", then "eng". The loop stops early
            // once the remaining value is 0, so a code of 0 gives an empty string.
            for (int i = 0; (i < 3) && (il != 0); il = il >> 8, ++i)
                language = (char)(il & 0xff) + language;

            return language;
        }

        public static bool IsSimilarType(LogicalType logtype, IGetSetParamDisp pvrstream)
        {
            int strtype = -1;
            // strtype stays -1 if the call does not set it. The result compares logical kinds, so
            // a stream that maps to Unknown matches a logtype of Unknown.
            pvrstream.GetLongParam((int)_MediaStreamProperty.propMediaStreamType, ref strtype);
            return (GetLogicalType((_MediaStreamType)strtype) == logtype);
        }

        #region Properties
        public _MediaStreamType Type
        {
            get { return m_Type; }
        }
        public int Id
        {
            get { return m_Id; }
        }
        public bool IsScrambled
        {
            get { return m_bScrambled; }
        }
        public int Pid
        {
            get { return m_Pid; }
        }
        public TeletextType TeletextType
        {
            get { return m_TeletextType; }
        }
        #endregion

        private int m_Id;
        private _MediaStreamType m_Type;
        private bool m_bScrambled;
        private int m_Pid;
        private TeletextType m_TeletextType;
    }
}
