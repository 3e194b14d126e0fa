// Placeholder for the VRBox renderer COM coclass VRManagerClass (Mono cannot activate COM); does nothing yet.
namespace CODEC.VRBox
{
    public class VRManagerClass
    {
    }
}
