// DirectShow COM coclass VideoMixingRenderer (quartz/evr); callers create it with new and cast it to its interfaces.
using System.Runtime.InteropServices;

namespace WELTETIX.Misc.DirectShow
{
    [ComImport, Guid("B87BEB7B-8D29-423F-AE4D-6582C10175AC")]
    public class VideoMixingRenderer
    {
    }
}
