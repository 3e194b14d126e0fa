// Stands in for the TBone media engine COM coclass MediaPlayerClass (Mono cannot activate COM): renders a file into
// the caller's graph and lists its streams through ffprobe.
namespace WELTETIX.Misc.DirectShow.TBone
{
    public class MediaPlayerClass : MediaPlayer
    {
        IAMStreamSelect m_Streams;

        public IAMStreamSelect GetStreamSelection() { return m_Streams; }

        public void RenderFileInGraph(IGraphBuilder pGraphBuilder, string FileName)
        {
            m_Streams = new StreamSelect(FFProbe.Probe(FileName));
            pGraphBuilder.RenderFile(FileName, null);
        }
    }
}
