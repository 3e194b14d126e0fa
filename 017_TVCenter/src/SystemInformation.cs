/*
 * Builds a plain-text diagnostic report covering the application, its license, its settings, the
 * configured TV devices and the host machine, and gives it to the user as a log file or as a mail
 * attachment. The Save overloads lead to the list-based Save, which picks a recipient address,
 * writes the optional user description, then the report from WriteSystemInfo, then each exception.
 * The MailTo overloads lead to the list-based MailTo, which builds a short mail body, writes the
 * full report to a temp file through Save, and passes both to the mail helper with a subject built
 * partly by GetHardwareString. Failures while writing or mailing are logged through PTrace and are
 * not thrown to the caller.
 */
namespace TvApp
{
	using Interop.TaldeVel;
	using WELTETIX.Misc.DirectShow;
	using WELTETIX.Misc.IO;
	using WELTETIX.Misc.Windows;
	using WELTETIX.QUASL;
	using WELTETIX.TV;
	using WELTETIX.TV.Configuration;
	using WELTETIX.TV.Helper;
	using WELTETIX.TV.Licensing;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Management;
	using NetFwTypeLib;
	using System.Security.Principal;
	using System.Windows.Input;

	/// <summary>
	/// System information.
	/// </summary>
	public class SystemInformation
	{

		/// <summary>
		/// Default file name offered by the save dialog, placed in the application data folder.
		/// </summary>
		private const string c_LogFileName = "SystemInfo.log";

		/// <summary>E-mail address for support requests.</summary>
		private const string c_MailAddressSupport = "support@tvvendor.example";

		/// <summary>E-mail address for error reports.</summary>
		private const string c_MailAddressErrorReport = "errorreport@tvvendor.example";

		/// <summary>E-mail address for beta error reports.</summary>
		private const string c_MailAddressBeta = "beta@tvvendor.example";

		/// <summary>Mail body separator.</summary>
		private const string c_Separator = "--------------------------------------------------";

		/// <summary>
		/// Saves TV information to txt file at path.
		/// </summary>
		/// <param name="path">Path to save information.</param>
		public static void Save(string path)
		{
			Save(path, (Exception)null);
		}
		
		/// <summary>
		/// Saves TV information to txt file at path.
		/// </summary>
		/// <param name="path">Path to save information.</param>
		/// <param name="ex">Exception with crash stack.</param>
		public static void Save(string path, Exception ex)
		{
			Save(path, ex, null);
		}

		/// <summary>
		/// Saves TV information to txt file at path.
		/// </summary>
		/// <param name="path">Path to save information.</param>
		/// <param name="ex">Exception with crash stack.</param>
		/// <param name="userDescription">Description of the action(s) that preceded the crash.</param>
		public static void Save(string path, Exception ex, string userDescription)
		{
			// A null ex still becomes a one-item list, so the list overload sees Count 1. It then
			// picks the error-report address and writes an EXCEPTION header with no exception text
			// under it.
			Save(path, new List<Exception>() { ex }, userDescription);
		}

		/// <summary>
		/// The output order is fixed: address line, optional description with separator, system
		/// report, then the exception block. A null path first asks the user for a location, and
		/// cancelling returns without writing anything.
		/// </summary>
		public static void Save(string path, IList<Exception> exList, string userDescription)
		{
			if (path == null)
			{
				var saveFile = new Microsoft.Win32.SaveFileDialog();
				saveFile.AddExtension = true;
				saveFile.DefaultExt = ".log";
				saveFile.FileName = System.IO.Path.Combine(WELTETIX.WPFCore.Application.AppDataPath, SystemInformation.c_LogFileName);

				var result = saveFile.ShowDialog();
				// ShowDialog gives null or false when the dialog is cancelled or closed, and only
				// true goes on to write the file.
				if (!result.GetValueOrDefault() || !result.HasValue)
				{
					return;
				}

				path = saveFile.FileName;
			}

			try
			{
				// The false argument overwrites any existing file at the path instead of appending
				// to it.
				using (var stream = new StreamWriter(path, false))
				{
					string address = null;

					// A beta build takes priority over the error state. Otherwise a non-empty list
					// selects the error-report address, and a null or empty list selects the
					// support address. MailTo repeats this rule, so keep the two copies in step.
					if (App.IsBetaVersion)
					{
						address = SystemInformation.c_MailAddressBeta;
					}
					else if ((exList != null) && exList.Count > 0)
					{
						address = SystemInformation.c_MailAddressErrorReport;
					}
					else
					{
						address = SystemInformation.c_MailAddressSupport;
					}

					stream.WriteLine("Please send this information to {0}.", address);
					stream.WriteLine();

					if (userDescription != null)
					{
						stream.WriteLine(userDescription);
						stream.WriteLine();
						stream.WriteLine(SystemInformation.c_Separator);
						stream.WriteLine();
						stream.WriteLine();
					}

					// This inner try logs a failure anywhere in WriteSystemInfo and lets the file
					// continue. The header, any report text already written and the exception
					// block below still reach the file.
					try
					{
						// The report runs WMI queries and COM calls that can take noticeable time,
						// so a wait cursor is shown. The finally block restores the default cursor
						// even when collection fails.
						Mouse.OverrideCursor = Cursors.Wait;

						SystemInformation.WriteSystemInfo(stream);
					}
					catch (Exception ex)
					{
						PTrace.DERR(ex.ToString());
					}
					finally
					{
						Mouse.OverrideCursor = null;
					}

					// Null entries are skipped. The header and closing separator are still written
					// for any non-null list, even when every entry is null.
					if (exList != null)
					{
						stream.WriteLine(SystemInformation.c_Separator);
						stream.WriteLine("EXCEPTION");

						foreach (var ex in exList)
						{
							if (ex != null)
							{
								stream.WriteLine(SystemInformation.c_Separator);
								stream.WriteLine(ex.ToString());
							}
						}

						stream.WriteLine(SystemInformation.c_Separator);
					}
				}
			}
			catch (Exception ex)
			{
				// If the file cannot be opened, nothing is written and the error is only logged.
				PTrace.DERR(ex.ToString());
			}
		}

		/// <summary>
		/// Opens the default mail program including the error report and system information (in attachement).
		/// </summary>
		public static void MailTo()
		{
			MailTo(null);
		}

		/// <summary>
		/// Opens the default mail program including the error report and system information (in attachement).
		/// </summary>
		/// <param name="ex">Exception with crash stack.</param>
		public static void MailTo(Exception ex)
		{
			MailTo(ex, null);
		}

		/// <summary>
		/// Opens the default mail program including the error report and system information (in attachement).
		/// </summary>
		/// <param name="ex">Exception with crash stack.</param>
		/// <param name="userDescription">Description of the action(s) that preceded the crash.</param>
		public static void MailTo(Exception ex, string userDescription)
		{
			// A null ex passes a null list rather than a list holding null. The subject then reads
			// "Support request" and the support or beta address is chosen.
			if (ex == null)
			{
				MailTo((IList<Exception>)null, userDescription);
			}
			else
			{
				MailTo(new List<Exception>() { ex }, userDescription);
			}
		}

		/// <summary>
		/// Opens the default mail program including the error report and system information (in attachement).
		/// </summary>
		/// <param name="exList">Exceptions with crash stack.</param>
		/// <param name="userDescription">Description of the action(s) that preceded the crash.</param>
		public static void MailTo(IList<Exception> exList, string userDescription)
		{
			// The mail body holds only the description and the first exception, while the
			// attachment carries the full list. With three exceptions, the body shows "EXCEPTION:
			// 1 of 3" followed by the text of exList[0].
			try
			{
				var stringBuilder = new System.Text.StringBuilder();
				using (var writer = new StringWriter(stringBuilder))
				{
					writer.WriteLine();
					if (userDescription != null)
					{
						writer.WriteLine(userDescription);
						writer.WriteLine();
					}

					if ((exList != null) && exList.Count > 0)
					{
						writer.WriteLine();
						writer.WriteLine(SystemInformation.c_Separator);
						writer.WriteLine(string.Format("EXCEPTION: 1 of {0}", exList.Count));
						writer.WriteLine(SystemInformation.c_Separator);
						writer.WriteLine(exList[0].ToString());
					}
				}

				// The file has a fixed name in the user's temp folder, so each call overwrites the
				// previous report. Save is given a path here, so no dialog appears.
				var temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SysInfo.txt");
				SystemInformation.Save(temp, exList, userDescription);

				string address = null;

				if (App.IsBetaVersion)
				{
					address = SystemInformation.c_MailAddressBeta;
				}
				else if ((exList != null) && exList.Count > 0)
				{
					address = SystemInformation.c_MailAddressErrorReport;
				}
				else
				{
					address = SystemInformation.c_MailAddressSupport;
				}

				// With two recognised devices, the result looks like "Error,(A,B),(version),(geo
				// id)". The geo id is formatted with "d" as a plain decimal integer.
				var subject = (exList == null || exList.Count == 0) ? "Support request" : "Error";

				subject = string.Format(
					"{0},({1}),({2}),({3})", 
					subject, 
					GetHardwareString(),
					App.Version,
					CountryHelper.CurrentLocation.GeoId.ToString("d"));

				var body = stringBuilder.ToString();
				var attachments = new string[] { temp };
				WELTETIX.Misc.IO.MailTo.Send(address, subject, body, attachments);
			}
			catch (Exception ex)
			{
				PTrace.DERR(ex.ToString());
			}
		}

		/// <summary>
		/// Joins the internal names of the configured devices that the product manager recognises
		/// into one comma-separated string. Devices without device info are skipped, and no devices
		/// gives an empty string.
		/// </summary>
		private static string GetHardwareString()
		{
			var stringBuilder = new System.Text.StringBuilder();

			try
			{
				var instances = new List<IDeviceConfig>();
				ConfigurationManager.Global.DevicesGet(instances, typeof(DeviceConfig));

				foreach (var instance in instances)
				{
					var sourceName = PvrDeviceHelper.GetSourceName(instance.PvrId);
					var deviceInfo = ProductManager.Global.GetDeviceInfo(sourceName);

					if (deviceInfo != null)
					{
						stringBuilder.AppendFormat("{0},", deviceInfo.InternalName);
					}
				}

				if (stringBuilder.Length > 0)
				{
					// Drops the trailing comma, so "A,B," becomes "A,B". After an exception this
					// trim is skipped, and the names gathered so far are returned, possibly still
					// ending in a comma.
					stringBuilder.Remove(stringBuilder.Length - 1, 1);
				}
			}
			catch (Exception ex)
			{
				PTrace.DERR(ex.ToString());
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Writes the report sections in a fixed order and has no exception handling of its own.
		/// The first failing query or call ends the report at that point, and the exception reaches
		/// the catch in Save.
		/// </summary>
		private static void WriteSystemInfo(TextWriter writer)
		{
			writer.WriteLine("Log date: {0} GMT", DateTime.UtcNow);
			writer.WriteLine();
			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("TV SOFTWARE");
			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("TVCenter {0}", App.Version);
			writer.WriteLine();

			var licensing = LicensingManager.Global;
			writer.WriteLine("Serial: {0}", licensing.SerialNumber);
			writer.WriteLine("Passport: {0}", licensing.ChallengeKey);
			writer.WriteLine();

			writer.WriteLine("Registered: {0}", licensing.IsRegistered);
			if (licensing.IsRegistered)
			{
				var data = licensing.RegisteredData;

				// Optional registration fields are left out when null, while Member Id is written
				// for every registered license.
				if (data.FirstName != null)
				{
					writer.WriteLine("FirstName: {0}", data.FirstName);
				}

				if (data.LastName != null)
				{
					writer.WriteLine("LastName: {0}", data.LastName);
				}
					
				if (data.Email != null)
				{
					writer.WriteLine("Email: {0}", data.Email);
				}

				if (data.RegionCode != null)
				{
					writer.WriteLine("Region Code: {0}", data.RegionCode);
				}

				writer.WriteLine("Member Id: {0}", data.MemberId);
			}

			writer.WriteLine();

			// The feature list is copied, so adding TV and HARDWARE does not change the shared
			// FeatureList.
			var features = new List<Features>(SettingsPageInformation.FeatureList);
			features.Add(Features.TV);
			features.Add(Features.HARDWARE);

			foreach (var feature in features)
			{
                writer.WriteLine("{0}: {1} ({2})", feature, licensing.GetExpirationType(feature), licensing.GetExpirationDate(feature));
            }

			writer.WriteLine();

			var settigns = App.Current.SettingsBag;

			writer.WriteLine("SETTINGS");
			writer.WriteLine();
			writer.WriteLine("VideoRenderer: {0}", settigns.VideoRendererMode);
			writer.WriteLine("DXVA: {0}", settigns.PreferDXVA);
			writer.WriteLine("FullHD: {0}", settigns.FullResolution);
			writer.WriteLine("Deinterlace: {0}", settigns.Deinterlace);
			writer.WriteLine("Monitors: {0}", System.Windows.Forms.SystemInformation.MonitorCount);
			writer.WriteLine();

			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("TV HARDWARE");
			writer.WriteLine(SystemInformation.c_Separator);


			// This collection of MEDIA-class signed drivers is enumerated here and again in the
			// sound section. That relies on the searcher's default rewindable enumeration.
			var searcher = new ManagementObjectSearcher("Select * from Win32_PnPSignedDriver where DeviceClass = 'MEDIA'");
			var drivers = searcher.Get();

			var instances = new List<IDeviceConfig>();
			ConfigurationManager.Global.DevicesGet(instances, typeof(DeviceConfig));

			foreach (var instance in instances)
			{
				var sourceName = PvrDeviceHelper.GetSourceName(instance.PvrId);

				writer.WriteLine("{0} - {1}", ProductManager.Global.Localize(sourceName), instance.State);

				var deviceInfo = ProductManager.Global.GetDeviceInfo(sourceName);
				foreach (ManagementObject driver in drivers)
				{
					// A driver matches when its PnP DeviceID begins with the device's known ID,
					// and every matching driver is printed. A device with no device info prints
					// only its name and state.
					if (deviceInfo != null && ((string)driver["DeviceID"]).StartsWith(deviceInfo.DeviceID))
					{
						writer.WriteLine("Driver: {0} {1}", driver["DriverName"], driver["DriverVersion"]);
						writer.WriteLine();
					}
				}
			}

			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("OPERATING SYSTEM");
			writer.WriteLine(SystemInformation.c_Separator);

			searcher = new ManagementObjectSearcher("Select * from Win32_OperatingSystem");
			var collection = searcher.Get();

			foreach (ManagementObject os in collection)
			{
				// OSLanguage is a numeric locale identifier, which is turned into a culture to
				// print its name.
				var lang = new CultureInfo(Convert.ToInt32(os["OSLanguage"]));
				var region = CountryHelper.CurrentLocation;

				writer.WriteLine("{0} {1} {2}", os["Caption"], os["Version"], os["CSDVersion"]);
				writer.WriteLine("64 Bit: {0}", OSVersion.IsRunningAsWow64Process);
				writer.WriteLine("Language: {0} = {1}", lang.Name, lang.EnglishName);
				writer.WriteLine("Location: {0} = {1}", region.Name, region.EnglishName);
				// CurrentTimeZone is the offset from UTC in minutes, and integer division
				// truncates it. For example, 330 prints 5 and -210 prints -3.
				writer.WriteLine("Time Zone: {0} hours", ((Int16)os["CurrentTimeZone"])/60);
				// WMI reports these memory values in kilobytes, and the free amount is printed
				// before the total.
				writer.WriteLine("Physical Memory: {0} / {1} KB free", (UInt64)os["FreePhysicalMemory"], (UInt64)os["TotalVisibleMemorySize"]);
				writer.WriteLine("Virtual Memory : {0} / {1} KB free", (UInt64)os["FreeVirtualMemory"], (UInt64)os["TotalVirtualMemorySize"]);
				writer.WriteLine();
			}

			// The 260-character buffer is reused. It first receives the theme file path, then that
			// text is passed in while the same buffer receives the display name, so the second
			// call overwrites the first result.
			var buffer = new System.Text.StringBuilder(260);
			UxTheme.GetCurrentThemeName(buffer, buffer.Capacity, null, 0, null, 0);

			writer.WriteLine("Theme File: {0}", buffer.ToString());
			UxTheme.GetThemeDocumentationProperty(buffer.ToString(), 
				"DisplayName", 
				buffer, 
				buffer.Capacity);

			writer.WriteLine("Theme Name: {0}", buffer.ToString());
			writer.WriteLine();
						
			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("POWER SCHEME");
			writer.WriteLine(SystemInformation.c_Separator);

			var status = new Kernel32.SYSTEM_POWER_STATUS();
			Kernel32.GetSystemPowerStatus(ref status);

			// Any nonzero line status counts as AC, and this flag picks between the AC and DC
			// timeouts below.
			var ac = status.ACLineStatus > 0;
			writer.WriteLine("AC Power: {0}", ac);

			var policy = new PowrProf.POWER_POLICY();
			var global = new PowrProf.GLOBAL_POWER_POLICY();

			if (PowrProf.GetCurrentPowerPolicies(ref global, ref policy))
			{
				// The policy timeouts are in seconds and are printed in minutes. Hibernate adds
				// the standby idle time to the S4 doze time, so 900 and 1800 seconds print 15 + 30
				// = 45. If the policy call fails, these four lines are omitted.
				writer.WriteLine("Monitor:   {0} min.", ac ? policy.user.VideoTimeoutAc / 60 : policy.user.VideoTimeoutDc / 60);
				writer.WriteLine("Harddisk:  {0} min.", ac ? policy.user.SpindownTimeoutAc / 60 : policy.user.SpindownTimeoutDc / 60);
				writer.WriteLine("Standby:   {0} min.", ac ? policy.user.IdleTimeoutAc / 60 : policy.user.IdleTimeoutDc / 60);
				writer.WriteLine("Hibernate: {0} min.", ac ? policy.user.IdleTimeoutAc / 60 + policy.mach.DozeS4TimeoutAc / 60 : policy.user.IdleTimeoutDc / 60 + policy.mach.DozeS4TimeoutDc / 60);
			}

			writer.WriteLine();

			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("USER ACCOUNT");
			writer.WriteLine(SystemInformation.c_Separator);

			var identity = WindowsIdentity.GetCurrent();
			var principal = new WindowsPrincipal(identity);

			// Every built-in role is tested against the current user, and one line is written for
			// each group the user belongs to.
			foreach (WindowsBuiltInRole role in Enum.GetValues(typeof(WindowsBuiltInRole)))
			{
				if (principal.IsInRole(role))
				{
					writer.WriteLine("User Group: {0}", role);
				}
			}

			writer.WriteLine();

			// These elevation lines are written only on Vista or later.
			if (OSVersion.IsWindowsVistaOrBetter)
			{
				writer.WriteLine("UAC: {0}", AdvApi32.IsUAC);
				writer.WriteLine("Elevation: {0}", AdvApi32.ElevationType);
				writer.WriteLine("Elevated: {0}", AdvApi32.IsElevated);
				writer.WriteLine();
			}

			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine(".NET FRAMEWORK");
			writer.WriteLine(SystemInformation.c_Separator);

			// Each subkey under the NDP key gives one line with its Version value, or "n/a" when
			// that value is absent.
			var ndpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\NET Framework Setup\NDP");

			foreach (var subKeyName in ndpKey.GetSubKeyNames())
			{
				var subKey = ndpKey.OpenSubKey(subKeyName);
				var version = (string)subKey.GetValue("Version", "n/a");

				writer.WriteLine("{0} ({1})", subKeyName, version);
			}

			writer.WriteLine();
			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("PROCESSOR");
			writer.WriteLine(SystemInformation.c_Separator);

			searcher = new ManagementObjectSearcher("Select * from Win32_Processor");
			collection = searcher.Get();

			foreach (ManagementObject processor in collection)
			{
				writer.WriteLine("{0}", processor["Name"]);
				writer.WriteLine("{0} cores, {1} logical CPUs", processor["NumberOfCores"], processor["NumberOfLogicalProcessors"]);
				writer.WriteLine();
			}

			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("VIDEO CONTROLLER");
			writer.WriteLine(SystemInformation.c_Separator);

			searcher = new ManagementObjectSearcher("Select * from Win32_VideoController");
			collection = searcher.Get();

			foreach (ManagementObject controller in collection)
			{
				writer.WriteLine("{0}", controller["Name"]);
				writer.WriteLine("Driver: {0} {1}", controller["InstalledDisplayDrivers"], controller["DriverVersion"]);
				writer.WriteLine("Mode: {0}", controller["VideoModeDescription"]);
				writer.WriteLine();
			}

			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("SOUND DEVICE");
			writer.WriteLine(SystemInformation.c_Separator);

			var deviceIds = new List<string>();

			searcher = new ManagementObjectSearcher("Select * from Win32_SoundDevice");
			collection = searcher.Get();

			foreach (ManagementObject sound in collection)
			{
				// Sound device IDs are compared exactly with the MEDIA signed-driver collection
				// gathered earlier. Only sound devices that have such a driver entry appear in
				// this section.
				deviceIds.Add((string)sound["DeviceID"]);
			}

			foreach (ManagementObject driver in drivers)
			{
				if (deviceIds.Contains((string)driver["DeviceID"]))
				{
					writer.WriteLine("{0}", driver["DeviceName"]);
					writer.WriteLine("Driver: {0} {1}", driver["DriverName"], driver["DriverVersion"]);
					writer.WriteLine();
				}
			}

			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("NETWORK CONNECTIONS");
			writer.WriteLine(SystemInformation.c_Separator);

			searcher = new ManagementObjectSearcher("Select * from Win32_NetworkAdapterConfiguration");
			collection = searcher.Get();

			foreach (ManagementObject network in collection)
			{
				// Only adapters with IP enabled are listed. The address, gateway and subnet array
				// properties can be null, so each is checked before it is looped over.
				if ((bool)network["IPEnabled"])
				{
					writer.WriteLine("{0}", network["Description"]);
					var ips = (string[])network["IPAddress"];
					if (ips != null)
					{
						foreach (var ip in ips)
						{
							writer.WriteLine("IP Address: {0}", ip);
						}
					}
					var gateways = (string[])network["DefaultIPGateway"];
					if (gateways != null)
					{
						foreach (var gateway in gateways)
						{
							writer.WriteLine("Default Gateway: {0}", gateway);
						}
					}
					var subNets = (string[])network["IPSubnet"];
					if (subNets != null)
					{
						foreach (var subNet in subNets)
						{
							writer.WriteLine("Subnet Mask: {0}", subNet);
						}
					}
					writer.WriteLine("DHCP Server: {0}", network["DHCPServer"]);
					writer.WriteLine("DNS Domain: {0}", network["DNSDomain"]);
					writer.WriteLine();
				}
			}

			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("WINDOWS FIREWALL");
			writer.WriteLine(SystemInformation.c_Separator);

			// The firewall manager is created as a COM object from its ProgID. Only enabled
			// authorized applications and enabled ports are listed: first the globally open ports,
			// then each service's own ports.
			var firewall = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("hnetcfg.fwmgr"));
			writer.WriteLine("Profile: {0}", firewall.CurrentProfileType);
			writer.WriteLine("Enabled: {0}", firewall.LocalPolicy.CurrentProfile.FirewallEnabled);

			foreach (INetFwAuthorizedApplication app in firewall.LocalPolicy.CurrentProfile.AuthorizedApplications)
			{
				if (app.Enabled)
				{
					writer.WriteLine("Auth. App: {0} ({1})", app.Name, app.Scope);
				}
			}

			foreach (INetFwOpenPort port in firewall.LocalPolicy.CurrentProfile.GloballyOpenPorts)
			{
				if (port.Enabled)
				{
					// The {0,5} format right-aligns the port number in five characters so the port
					// columns line up.
					writer.WriteLine("Open Port: {0,5} {1} {2} ({3})", port.Port, port.Protocol, port.Name, port.Scope);
				}
			}

			foreach (INetFwService service in firewall.LocalPolicy.CurrentProfile.Services)
			{
				foreach (INetFwOpenPort port in service.GloballyOpenPorts)
				{
					if (port.Enabled)
					{
						writer.WriteLine("Open Port: {0,5} {1} {2} / {3} ({4})", port.Port, port.Protocol, service.Name, port.Name, port.Scope);
					}
				}
			}

			writer.WriteLine();
			writer.WriteLine(SystemInformation.c_Separator);
			writer.WriteLine("LOGICAL DISK");
			writer.WriteLine(SystemInformation.c_Separator);

			searcher = new ManagementObjectSearcher("Select * from Win32_LogicalDisk");
			collection = searcher.Get();

			foreach (ManagementObject disk in collection)
			{
				if (((UInt32)disk["DriveType"]) != 4) // NETWORK_DRIVE
				{
					writer.WriteLine("{0} - {1}", disk["Description"], disk["Name"]);
					if (((UInt32)disk["DriveType"]) == 3) // LOCAL_DRIVE
					{
						// FreeSpace and Size are in bytes and are divided by 1024 into kilobytes,
						// so 1073741824 prints 1048576. Only drive type 3 gets a size line, while
						// other non-network drives show just their description and name.
						writer.WriteLine("Size: {0} / {1} KB free", (UInt64)disk["FreeSpace"] / 1024, (UInt64)disk["Size"] / 1024);
					}
					writer.WriteLine();
				}
			}
		}
	}
}
