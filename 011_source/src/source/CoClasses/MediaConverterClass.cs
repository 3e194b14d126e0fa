// TBone media engine COM coclass MediaConverterClass (created through the coclass interface MediaConverter).
using System.Runtime.InteropServices;

namespace WELTETIX.Misc.DirectShow.TBone
{
    [ComImport, Guid("98F8A5F0-9BD8-4EA1-8A51-34DE2FD9D3E0"), ClassInterface(ClassInterfaceType.None), TypeLibType(2)]
    public class MediaConverterClass
    {
    }
}
