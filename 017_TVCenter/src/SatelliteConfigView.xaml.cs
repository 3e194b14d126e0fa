/*
 * Hosts the satellite antenna settings in a dialog, backed by a view model built from the given
 * antennas. When the dialog closes, antennas are saved only on a positive result, and closing is
 * never blocked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using WELTETIX.TV;
using WELTETIX.TV.Configuration;
using WELTETIX.WPFCore;

namespace TvApp
{
	public partial class SatelliteConfigView : UserControl, IStandardDialogClient
	{
		private SatelliteConfigViewModel m_ViewModel;

		public SatelliteConfigView(IList<IAntenna> antennas)
		{
			InitializeComponent();

			m_ViewModel = new SatelliteConfigViewModel(antennas);
			DataContext = m_ViewModel;
		}


		#region IStandardDialogClient Members

		public bool AllowClose(bool dialogResult)
		{
			if (dialogResult)
				m_ViewModel.SaveAntennas();
			return true;
		}

		#endregion
	}
}
