/*
 * Code-behind for a user control whose constructor only loads its markup.
 */
using System.Windows.Controls;

namespace TvApp
{
    public partial class OsdVolumeInfo : UserControl
    {
        public OsdVolumeInfo()
        {
            InitializeComponent();
        }
    }
}
