/*
 * Code-behind for a XAML user control; its constructor only loads the markup-defined content
 * through InitializeComponent and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TvApp
{
    /// <summary>
    /// Interaction logic for OsdVolumeMutedInfo.xaml
    /// </summary>
    public partial class OsdVolumeMutedInfo : System.Windows.Controls.UserControl
    {
        public OsdVolumeMutedInfo()
        {
            InitializeComponent();
        }
    }
}
