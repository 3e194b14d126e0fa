// TBone media engine COM coclass MediaPlayerClass (created through the coclass interface MediaPlayer).
using System.Runtime.InteropServices;

namespace WELTETIX.Misc.DirectShow.TBone
{
    [ComImport, Guid("3A725D61-C4D6-4D1F-8FC8-6E492ED3246F"), ClassInterface(ClassInterfaceType.None), TypeLibType(2)]
    public class MediaPlayerClass
    {
    }
}
