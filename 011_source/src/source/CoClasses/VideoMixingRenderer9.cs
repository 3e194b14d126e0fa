// DirectShow COM coclass VideoMixingRenderer9 (quartz/evr); callers create it with new and cast it to its interfaces.
using System.Runtime.InteropServices;

namespace WELTETIX.Misc.DirectShow
{
    [ComImport, Guid("51B4ABF3-748F-4E3B-A276-C828330E926A")]
    public class VideoMixingRenderer9
    {
    }
}
