/*
 * Carries the device affected by a change together with the kind of change, both fixed at
 * construction and read-only afterwards.
 */
using System;

namespace WELTETIX.TV.Assistant
{
	public class DeviceChangedEventArgs : EventArgs
	{
		private IDevice m_Device;
		private DeviceChangedType m_DeviceChangedType;

		public DeviceChangedEventArgs(IDevice device, DeviceChangedType changedType)
		{
			m_Device = device;
			m_DeviceChangedType = changedType;
		}

		public IDevice Device
		{
			get { return m_Device; }
		}
		public DeviceChangedType	DeviceChangedType
		{
			get { return m_DeviceChangedType; }
		}
	}
}
