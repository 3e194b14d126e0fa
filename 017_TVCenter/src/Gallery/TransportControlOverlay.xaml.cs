/*
 * A user control whose code only loads its markup-defined component.
 */
using System.Windows.Controls;

namespace TvApp.Gallery
{
	public partial class TransportControlOverlay : UserControl
	{
		public TransportControlOverlay()
		{
			InitializeComponent();
		}
	}
}
