/*
 * Models a channel that is a device input terminal rather than a broadcast service. Every
 * constructor ends in the four-argument one, which sets the channel type to Input and turns the
 * device state into the Available value. Copying runs the base OnCopyFrom first and then adds the
 * input fields.
 */
using Interop.TaldeVel;

using WELTETIX.TV.Configuration;
using WELTETIX.TV.Channels;

namespace WELTETIX.TV.Helper {
	/// <summary>
	/// Input channel class.
	/// </summary>
	public class InputChannel : ChannelBase, IInputChannel {
		public InputChannel()
			: this(string.Empty, string.Empty, tagAnalogVideoStandard.AnalogVideo_None) { }
		public InputChannel(string devname, string inputname, tagAnalogVideoStandard standard)
			: this(devname, inputname, standard, DeviceState.Succeeded | DeviceState.Available) { }
		public InputChannel(string devname, string inputname, tagAnalogVideoStandard standard, DeviceState deviceState) {
			this.DeviceName = devname;
			this.InputName = inputname;
			this.VideoStandard = standard;
			base.ChannelType = WELTETIX.TV.Channels.ChannelType.Input;
			// Available becomes 1 only when both the Succeeded and Available bits are set; a state
			// with only Succeeded gives 0.
			int state = (int)DeviceState.Succeeded | (int)DeviceState.Available;
			base.Available = ((int)deviceState & state) == state ? 1 : 0;
		}

		/// <summary>
		/// Device full path.
		/// </summary>
		public string DeviceName { get; set; }

		/// <summary>
		/// Input terminal name.
		/// </summary>
		public string InputName { get; set; }

		/// <summary>
		/// Output of decoder
		/// </summary>
		public tagAnalogVideoStandard VideoStandard { get; set; }

		protected override void OnCopyFrom(IChannelBase channelBase) {
			base.OnCopyFrom(channelBase);
			IInputChannel channel = channelBase as IInputChannel;
			// A source that is not an input channel copies only the common fields and leaves the
			// device, input and standard unchanged.
			if (channel != null) {
				this.DeviceName = channel.DeviceName;
				this.InputName = channel.InputName;
				this.VideoStandard = channel.VideoStandard;
			}
		}
	}
}
