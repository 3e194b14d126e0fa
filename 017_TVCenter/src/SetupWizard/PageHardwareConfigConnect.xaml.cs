/*
 * Code-behind for a XAML user control; the constructor only loads its markup-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TvApp.SetupWizard
{
  /// <summary>
  /// Interaction logic for PageHardwareConfigConnect.xaml
  /// </summary>
  public partial class PageHardwareConfigConnect : UserControl
  {
    public PageHardwareConfigConnect()
    {
      InitializeComponent();
    }
  }
}
