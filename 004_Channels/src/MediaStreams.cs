/*
 * Keeps the streams of one logical kind for a channel and lets callers read or change the active
 * one through the owning channel object, which holds the current selection.
 */
using System.Collections;
using System.Collections.Generic;

namespace WELTETIX.TV.PvrManager
{
    /// <summary>
    /// Stream collections have to respect the ICollection/IEnumerable interface!
    /// </summary>
    internal class StreamList<T> : List<T>, IStreams<T> where T : IMediaStream
    {
        public StreamList(PvrChannelObj o, MediaStream.LogicalType type)
        {
            m_ChannelObj = o;
            m_Type = type;
        }

        public T CurrentStream
        {
            get
            {
                // A Pid of 0 from the channel means there is no current stream. Otherwise the
                // first item with that Pid is returned, or default when none matches.
                int pid = m_ChannelObj.GetCurrentStreamPid(m_Type);
                if (pid == 0)
                    return default(T);

                for (int i = 0, n = this.Count; i < n; ++i)
                {
                    IMediaStream stream= this[i];
                    if (stream.Pid == pid)
                        return this[i];
                }
                return default(T);
            }
            set 
            {
                Result eRes = m_ChannelObj.SelectStream(value, m_Type);
                if (eRes != Result.eOK)
                    throw new PvrMgrException(eRes, "Stream does not match.");
            }
        }

        private PvrChannelObj m_ChannelObj;
        private MediaStream.LogicalType m_Type;
    }
}
