/*
 * Code-behind for the OsdRecordInfo user control; its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using System.Windows.Controls;

namespace TvApp {
  // ------------------------------------------------------------------
  /// <summary>
  /// OsdRecordInfo
  /// </summary>
  public partial class OsdRecordInfo : UserControl {
    // ----------------------------------------------------------------
    /// <summary>
    /// ctor()
    /// </summary>
    public OsdRecordInfo() {
      InitializeComponent();
    }
  }
}
