// Placeholder for the DirectShow COM coclass VideoMixingRenderer9 (Mono cannot activate COM); does nothing yet and offers
// none of the DirectShow interfaces, so callers' casts give null.
namespace WELTETIX.Misc.DirectShow
{
    public class VideoMixingRenderer9
    {
    }
}
