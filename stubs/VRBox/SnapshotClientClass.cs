// Placeholder for the VRBox COM coclass SnapshotClientClass (Mono cannot activate COM); Take leaves the bitmap as it is.
namespace CODEC.VRBox
{
    public class SnapshotClientClass : ISnapshot
    {
        public virtual void Take(int id, long hbitmap, long At) { }
    }
}
