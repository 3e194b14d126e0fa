/*
 * TV variant of the channel settings page, supplying a localized title and the TV channel type to
 * the base page.
 */
using WELTETIX.TV.Channels;
using WELTETIX.Translation;
using WELTETIX.WPFCore;

namespace TvApp
{

/// <summary>
/// Uses the same settings key as the display name below, with a minimum size of 500 by 300.
/// </summary>
[SettingsPageInfo(Name = "Settings.Channels", MinWidth = 500, MinHeight = 300, ImagePackURI = "pack://application:,,,/Images/SettingsChannels.png")]
public class SettingsPageChannelsTv : SettingsPageChannels
{
	public SettingsPageChannelsTv(ISettingsNavigation settingsNavigation)
	: base(settingsNavigation)
	{
    }

	/// ------------------------------------------------------------------------
	/// <summary>
	/// Display name of the page.
	/// </summary>
	/// ------------------------------------------------------------------------
	public override string DisplayName
	{
		get
		{
			return Translator.Global.Localize("Settings.Channels");
		}
	}

    /// <summary>
    /// Makes the base page work on TV channels.
    /// </summary>
    protected override ChannelType ChannelType
    {
		get
		{
			return ChannelType.TV;
		}
	}
}
}
