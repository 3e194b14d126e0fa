namespace WELTETIX.TV.PvrManager
{
  // The PVR of a manager object: made on the first Run/Pause, set up by the service each time, released when that
  // fails, on stop of service, resync and dispose (callers: PvrUtil.cs, PvrChannelObj.cs).
  internal abstract partial class PvrMgrObj
  {
    /// <summary>
    /// The PVR is built once and reused. When OnPrepare fails it is released, so the next Run or
    /// Pause builds a fresh one.
    /// </summary>
    private Result Prepare()
    {
      if (m_Pvr == null)
      {
        var pvr = new Interop.TaldeVel.Pvr3Class();
        pvr.OnStop += PvrEvents_OnStop;
        pvr.OnMediaEvent += PvrEvents_OnMediaEvent;
        m_Pvr = pvr;
      }
      Result result = OnPrepare();
      if (result != Result.Success)
        _ReleasePvr();
      return result;
    }

    /// <summary>
    /// Returns null so it can run as a Cmd.FnType, as Dispose does. The capturer is handed back
    /// even when there is no PVR.
    /// </summary>
    protected object _ReleasePvr()
    {
      var pvr = m_Pvr;
      if (pvr != null)
      {
        // The field is cleared before the handlers are detached.
        m_Pvr = null;
        pvr.OnStop -= PvrEvents_OnStop;
        pvr.OnMediaEvent -= PvrEvents_OnMediaEvent;
      }
      if (m_Capturer != null)
      {
        m_Capturer = null;
        m_PvrManager.ReleaseCapturer(m_Source);
      }
      return null;
    }
  }

  // The capability a tuner needs to be tuned through SetChannel3 (PvrChannelObj._SetChannel); a device busy with
  // another service lacks it and the object reads the channel the tuner is on.
  static class VendorCapabilities
  {
    internal const PvrMgrObjCaps Setget3Interface = PvrMgrObjCaps.CanChangeFrequency;
  }
}
