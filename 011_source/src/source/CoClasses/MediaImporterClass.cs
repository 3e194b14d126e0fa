// TBone media engine COM coclass MediaImporterClass (created through the coclass interface MediaImporter).
using System.Runtime.InteropServices;

namespace WELTETIX.Misc.DirectShow.TBone
{
    [ComImport, Guid("F80A45C1-C49D-4730-978D-48C605E57A4E"), ClassInterface(ClassInterfaceType.None), TypeLibType(2)]
    public class MediaImporterClass
    {
    }
}
