/*
 * Extends the progressive async result with the device manager, configuration objects, base path
 * and logical disk, so read and write routines such as the channel writer get them in one object.
 */
using System;
using WELTETIX.Misc.Util;
using WELTETIX.TV;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.MemoryStick;


namespace WELTETIX.TV.Assistant
{
	public class ReadWriteSyncAysncResult<T> : ProgressiveAsyncResult<T>
	{
		public ReadWriteSyncAysncResult(AsyncCallback asyncCallback, ASyncResultProgressCallback progressCallback)
			: base(asyncCallback, null, progressCallback)
		{
		}

		public IDeviceManager DeviceManager
		{
			get;
			set;
		}

		public IConfigurationManager ConfigurationManager
		{
			get;
			set;
		}

		public IConfiguration Configuration
		{
			get;
			set;
		}

		public string BasePath
		{
			get;
			set;
		}

		public LogicalDisk LogicalDisk
		{
			get;
			set;
		}
	}
}
