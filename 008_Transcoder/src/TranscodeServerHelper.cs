namespace WELTETIX.Transcode
{
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Ipc;

	using WELTETIX.Misc.Util;
	using WELTETIX.Misc.IO;
	using WELTETIX.BaseMedia;


	public abstract class TranscodeServerHelper
	{
		#region Variables
		// channel configuration info for TranscodeServer, must be equal on client (gui) and server (service)
		public static string ChannelName { get { return System.Environment.GetEnvironmentVariable("TVCENTER_TRANSCODE_CHANNEL") ?? "WELTETIX.Transcode"; } }
		public static readonly string ServiceName = "TranscodeServer.rem";
		public static string ServiceUrl { get { return string.Format("ipc://{0}/{1}", ChannelName, ServiceName); } }
		#endregion
	}
}
