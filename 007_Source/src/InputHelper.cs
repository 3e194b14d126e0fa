/*
 * Fills an input channel with data from the stored input configuration and builds the localized
 * two-line label used for inputs. The configuration is looked up by device name and input name,
 * and the first match supplies the display name, id and availability.
 */
using System;
using System.Collections.Generic;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.Translation;

namespace WELTETIX.TV.Assistant
{
	public class InputHelper
	{
		public static WELTETIX.TV.Channels.IChannelBase InputChannel2Channel(IInputConfigManager icp,
			WELTETIX.TV.Channels.IChannelBase channelBase)
		{
			// A missing config manager throws at once; a channel that is not an InputChannel is
			// returned as null without any lookup.
			if (icp == null)
				throw new System.ArgumentNullException();

			WELTETIX.TV.Helper.InputChannel inputChannel = channelBase as InputChannel;
			if (inputChannel != null)
			{
				InputConfigFilter filter = new InputConfigFilter();
				filter.Operand = FilterOperand.Equal_To;
				filter.PvrSourceName = inputChannel.DeviceName;
				filter.PvrInputName = inputChannel.InputName;

				List<IInputConfig> inputConfigs = new List<IInputConfig>();
				icp.Get(inputConfigs, typeof(InputConfig), filter);
				// When no configuration matches, the channel is returned unchanged.
				if (inputConfigs.Count > 0)
				{
					IInputConfig inputConfig = inputConfigs[0];
					inputChannel.DisplayName = LocalizedInputName(
						inputConfig.PvrInputName, inputConfig.PvrSourceName);
					inputChannel.Id = inputConfig.Id;
					// Both bits must be set: a config with the cable bit but not the enabled bit
					// gives Available 0.
					const DeviceState readyFlag = DeviceState.DeviceStateCable | DeviceState.DeviceStateEnabled;
					inputChannel.Available = ((inputConfig.DeviceState & readyFlag) == readyFlag) ? 1 : 0;
				}
			}
			return inputChannel;
		}

		public static string LocalizedInputName(string inputName, string device)
		{
			string input,source;
			// The input name is localized under a key with the "TV." prefix, the device name
			// through the product manager, and the two parts are joined as input on the first line
			// and source on the second.
			input = Translator.Global.Localize("TV." + inputName);
			source = WELTETIX.TV.ProductManager.Global.Localize(device);
			return string.Format("{0}\n{1}", input, source);
		}
	}
}
