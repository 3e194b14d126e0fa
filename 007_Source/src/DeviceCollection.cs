/*
 * Holds the known devices as a list, creates new devices through an overridable factory and finds
 * a device by its PVR id.
 */
using System.Collections.Generic;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Assistant
{
	public class DeviceCollection : List<IDevice>, IDeviceCollection
	{
		#region Creatable virtuals
		public virtual IDevice CreateInstance()
		{
			return new Device();
		}
		#endregion

		#region IDeviceCollection Members
		public IDevice FindDevice(string pvrId)
		{
			foreach (IDevice device in this)
			{
				// Exact, case-sensitive match on PvrId; the first match is returned, or null when
				// none matches.
				if (device.PvrId == pvrId)
					return device;
			}
			return null;
		}
		#endregion
	}
}
