/*
 * Settings page for advanced channel scanning. Two combo boxes bind to the given Scanner: one
 * lists regions from the global country list, the other offers tuning strategies. The properties
 * read back the current selections.
 */
using System.Windows;
using System.Windows.Controls;
using Interop.TaldeVel;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Helper;

namespace TvApp
{

/// ****************************************************************************
/// <summary>
/// Interaction logic for SettingsPageChannelScanAdvanced.xaml
/// </summary>
/// ****************************************************************************
public partial class SettingsPageChannelScanAdvanced : UserControl
{
#region Constructors

    /// ------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <see cref="TvApp.SettingsPageChannelScanAdvanced"/> class.
    /// </summary>
	/// ------------------------------------------------------------------------
	internal SettingsPageChannelScanAdvanced(Scanner scanner)
	{
		InitializeComponent();
		m_ComboBoxRegion.DataContext = scanner;
		m_ComboBoxRegion.ItemsSource = CountryHelper.Global.CountryInfos;

		// Only three strategies are offered, in this order, as a localized list for the combo box.
		LocalizedEnumList<tagTuningStrategy> tuningStrategies = new LocalizedEnumList<tagTuningStrategy>();
		tuningStrategies.Add(tagTuningStrategy.TuningStrategy_Minor_SD_Subchannel_First);
		tuningStrategies.Add(tagTuningStrategy.TuningStrategy_Minor_HD_Subchannel_First);
		tuningStrategies.Add(tagTuningStrategy.TuningStrategy_Major_Subchannel_First);
			
		m_ComboBoxStrategy.DataContext = scanner;
		m_ComboBoxStrategy.ItemsSource = tuningStrategies;
    }
    #endregion //Constructors

    #region properties

	/// <summary>
	/// Gets the region code.
	/// </summary>
	public string RegionCode
	{
		get
		{
			// Null when no region is selected; otherwise the combo box's selected value as a
			// string.
			return ((string)m_ComboBoxRegion.SelectedValue);
		}
	}

	public tagTuningStrategy TuningStrategy
	{
		get
		{
			// Unboxes the selected value to the strategy enum.
			return (tagTuningStrategy)m_ComboBoxStrategy.SelectedValue;
		}
	}

    #endregion //properties
}
}
