// DirectShow COM coclass FilterGraph (quartz/evr); callers create it with new and cast it to its interfaces.
using System.Runtime.InteropServices;

namespace WELTETIX.Misc.DirectShow
{
    [ComImport, Guid("E436EBB3-524F-11CE-9F53-0020AF0BA770")]
    public class FilterGraph
    {
    }
}
