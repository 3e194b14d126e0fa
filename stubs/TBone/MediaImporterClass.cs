// Placeholder for the TBone media engine COM coclass MediaImporterClass (Mono cannot activate COM); does nothing yet and
// offers none of the TBone interfaces; the TBone replacement over ffmpeg takes its place.
namespace WELTETIX.Misc.DirectShow.TBone
{
    public class MediaImporterClass
    {
    }
}
