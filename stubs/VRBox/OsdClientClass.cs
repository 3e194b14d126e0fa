// Placeholder for the VRBox renderer COM coclass OsdClientClass (Mono cannot activate COM); does nothing yet.
namespace CODEC.VRBox
{
    public class OsdClientClass
    {
    }
}
