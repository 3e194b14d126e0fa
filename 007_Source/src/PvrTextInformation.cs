/*
 * Wraps a PVR subtitle stream as text information and takes its language code; instances compare
 * and hash by the stream's Pid, and two instances without a stream count as equal.
 */
using WELTETIX.Misc.Media;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.PvrManager;

namespace WELTETIX.TV.Assistant 
{
    public class PvrTextInformation : TextInformation 
    {
        public PvrTextInformation() 
        {
            SubtitleStream = null;
        }

        public PvrTextInformation(ISubtitleStream subtitleStream) 
        {
            this.SubtitleStream = subtitleStream;
            // The stream must be non-null here, since its language code is read at once.
            Language = subtitleStream.LanguageCode;
        }

        public override bool Equals(object obj) 
        {
            PvrTextInformation other = obj as PvrTextInformation;

            if (other == null) 
            {
                return false;
            }

            if (SubtitleStream == null) 
            {
                return other.SubtitleStream == null;
            }

            // Reached only when this stream is set, so a missing other stream means unequal.
            if (other.SubtitleStream == null) 
            {
                return SubtitleStream == null;
            }

            return (SubtitleStream.Pid == other.SubtitleStream.Pid);
        }

        public override int GetHashCode() 
        {
            if (SubtitleStream == null) 
            {
                return 0;
            }
            return SubtitleStream.Pid;
        }

        public ISubtitleStream SubtitleStream { get; set; }
    }
}
