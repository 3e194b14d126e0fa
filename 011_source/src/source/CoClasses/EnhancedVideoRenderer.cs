// DirectShow COM coclass EnhancedVideoRenderer (quartz/evr); callers create it with new and cast it to its interfaces.
using System.Runtime.InteropServices;

namespace WELTETIX.Misc.DirectShow
{
    [ComImport, Guid("FA10746C-9B63-4B6C-BC49-FC300EA5F256")]
    public class EnhancedVideoRenderer
    {
    }
}
