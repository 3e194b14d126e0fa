/*
 * Pairs a window's bounds rectangle with its WindowState in one serializable value, each exposed
 * through a plain get and set property.
 */
using System.Windows;
namespace WELTETIX.WPFCore
{
  [System.Serializable]
  public struct WindowRestoreInfo
  {
    private Rect		m_Bounds;
    public Rect			Bounds
    {
      get { return m_Bounds; }
      set { m_Bounds = value; }
    }

    private WindowState m_WindowState;
    public WindowState	WindowState
    {
      get { return m_WindowState; }
      set { m_WindowState = value; }
    }
  }
}
