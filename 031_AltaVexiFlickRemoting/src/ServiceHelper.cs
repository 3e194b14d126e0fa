/*
 * Holds the static names that ServiceClient uses to reach the service over IPC. It also locates
 * the host executable, first through a machine-wide registry value and then through a Program
 * Files fallback.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace WELTETIX.TV.Remoting
{
	public abstract class ServiceHelper
	{
		public static readonly string ChannelName = "WELTETIX.TV.Remoting";
		public static readonly string ServiceName = "Service.rem";
		public static readonly string ServiceUrl = string.Format("ipc://{0}/{1}", ChannelName, ServiceName);

		public static string TvCenterExePath
		{
			get
			{
				string installPath = null;
				RegistryKey subKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WELTETIX Systems\\TVC");
				if (subKey != null)
					installPath = subKey.GetValue("InstallPath") as string;
				// The fallback is used when the key is missing or its value is not a string.
				if (installPath == null)
				{
					installPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
					installPath = Path.Combine(installPath, "WELTETIX Systems\\TVCenter");
				}
				installPath = Path.Combine(installPath, "TVCenter.exe");
				// This returns null if the executable is absent, and Initialize then skips
				// launching it.
				return (File.Exists(installPath)) ? installPath : null;
			}
		}
	}
}
