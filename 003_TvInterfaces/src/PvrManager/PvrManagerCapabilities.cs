namespace WELTETIX.TV.PvrManager
{
  // The capability names the TV player tests on IPvrMgrObj.Capabilities: the device's available capabilities drop
  // Master while another service (a recorder) owns it, and CanPlay once a scanner or outside user takes it.
  public static class PvrManagerCapabilities
  {
    /// <summary>
    /// CanSetChannel is Master, the CanChangeMapping bit 0x10000.
    /// </summary>
    public const PvrMgrObjCaps CanSetChannel = PvrMgrObjCaps.Master;
    public const PvrMgrObjCaps IsAcquired = PvrMgrObjCaps.CanPlay;
    /// <summary>
    /// IsAcquired and IsShared both test CanPlay (1), so a capability check cannot tell them apart.
    /// </summary>
    public const PvrMgrObjCaps IsShared = PvrMgrObjCaps.CanPlay;
  }
}
