/*
 * Radio variant of the channel settings page: it localizes its title and reports the radio channel
 * type to the shared base page.
 */
using WELTETIX.TV.Channels;
using WELTETIX.Translation;
using WELTETIX.WPFCore;

namespace TvApp
{

/// <summary>
/// Sets a minimum page size of 500 by 300.
/// </summary>
[SettingsPageInfo(Name = "Settings.ChannelsRadio", MinWidth = 500, MinHeight = 300, ImagePackURI = "pack://application:,,,/Images/SettingsChannelsRadio.png")]
public class SettingsPageChannelsRadio : SettingsPageChannels
{
    public SettingsPageChannelsRadio(ISettingsNavigation settingsNavigation)
	: base(settingsNavigation)
	{
    }

	public override string DisplayName
	{
		get
		{
			return Translator.Global.Localize("Settings.ChannelsRadio");
		}
	}

    protected override ChannelType ChannelType
    {
		get
		{
			return ChannelType.Radio;
		}
	}
}
}
