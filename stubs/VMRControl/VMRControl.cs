// Stands in for CODEC.PVRBox.VMRControl, the interop of the PVRBox video renderer destination: the settings the
// player gives the renderer of a PVR mode (VMR version and mode, deinterlacing) and its VRBox manager id.
namespace CODEC.PVRBox.VMRControl
{
    public interface IVMRControlMain
    {
        int ManagerID { get; }
        int VMRVersion { get; set; }
        int VMRMode { get; set; }
        int DeinterlacingMode { get; set; }
    }
}
