using System;
using System.Windows.Media;
using System.Windows.Media.Imaging; 
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.Translation;

namespace TvApp
{
 
/// <summary>
/// Specialized InputChannel used in the app.
/// </summary>
public class AppInputChannel : InputChannel
{
	/// <summary>
	/// Create an instance of an AppInputChannel.
	/// </summary>
	public AppInputChannel(IInputConfig ic)
		: base(ic.PvrSourceName, ic.PvrInputName, ic.VideoStandard, ic.DeviceState)
	{
		Id = ic.Id;
	}

	/// <summary>
	/// Logo of input channel.
	/// </summary>
	public ImageSource Logo
	{
		get
		{
			// Any input name containing "Composite" gets the composite icon; every other input
			// falls back to the S-Video icon. Each read creates a new BitmapImage.
			string imageName = InputName.Contains("Composite") ? "InputComposite.png" : "InputSVideo.png";
			return new BitmapImage(new Uri("pack://application:,,,/Images/" + imageName));
		}
	}
	
  	public string EpgInfo
  	{
  		get
  		{
  			// Input channels always report the no-EPG tooltip text.
  			return Translator.Global.Localize("ToolTip.NoEpg");
  		}
  	}
  	
  	/// <summary>
  	/// The display name.
  	/// </summary>
  	public override string DisplayName
  	{
  		get
  		{
			return InputHelper.LocalizedInputName(InputName, DeviceName);
		}

    	set
    	{
    		// Set DisplayName shouldn't be called on AppInputChannel.
    		try
    		{
    			throw new Exception("DisplayName can not be set on inputChannel.");
			}
    		catch (Exception) {}
    	}
	}

	private DisplayChannelListIndexInfo m_DisplayChannelListIndexInfo;

	/// <summary>
	/// The display of the current channel list index.
	/// </summary>
	public DisplayChannelListIndexInfo DisplayChannelListIndexInfo
	{
        get
        {
        	if (m_DisplayChannelListIndexInfo == null)
        	{
        		// Built once on first read from the zero-based ChannelListIndex, so index 0 shows
        		// as 1. Later changes to ChannelListIndex are not reflected.
        		m_DisplayChannelListIndexInfo = new DisplayChannelListIndexInfo(ChannelListIndex + 1);
        	}
        	return m_DisplayChannelListIndexInfo;
        }
	}

	/// <summary>
	/// The display of the current channel list index.
	/// </summary>
	public string DisplayChannelListIndex
    {
		get
        {
			return DisplayName;
        }
    }
}
}
