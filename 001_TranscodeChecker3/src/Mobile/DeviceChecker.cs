/*
 * Holds per-device lookup tables, a helper that finds plugin classes by reflection, and nothing
 * else. One table each for version, group GUID, display name, USB hardware-ID string and
 * ProfileFlags bit. All tables use the same field names, so a device's entries are matched by name
 * across them. The helper scans the public types of the assembly that contains it. It creates one
 * instance of every type assignable to a requested interface and returns those instances as a
 * typed array. The tables and the helper share no state.
 */
using System;
using System.Collections;
using WELTETIX.BaseMedia;
using System.Reflection;

namespace WELTETIX.Mobile
{
	public class DeviceCheckerVersion
	{
		public static readonly System.Version 	PinnacleSC1000 = new System.Version(1,0,0,1);
		/// <summary>
		/// Static field initializers run in textual order, so each Pinnacle field must stay above
		/// the Elreno field that copies it. Otherwise the alias would read the default value (null
		/// here) instead of the Pinnacle value.
		/// </summary>
		public static readonly System.Version 	ElrenoSC1000 = PinnacleSC1000;
		public static readonly System.Version 	PinnacleSC200 = new System.Version(1,0,0,1);
		public static readonly System.Version 	ElrenoSC200 = PinnacleSC200;
		public static readonly System.Version 	CreativeZenVision = new System.Version(1,0,0,1);
		public static readonly System.Version 	CreativeZenVisionM = new System.Version(1,0,0,1);
		public static readonly System.Version 	ArchosAV700TV  = new System.Version(1,0,0,1);
		public static readonly System.Version 	ArchosAV500 = new System.Version(1,0,0,1);
		public static readonly System.Version 	ArchosGmini500 = new System.Version(1,0,0,1);
		public static readonly System.Version 	ArchosGmini402 = new System.Version(1,0,0,1);
		public static readonly System.Version 	SonyPSP =  new System.Version(1,0,0,1);
		public static readonly System.Version 	AppleIPod = new System.Version(1,0,0,1);
	}

	/// <summary>
	/// Pinnacle and Elreno entries share one GUID, so both models land in the same device group.
	/// </summary>
	public class DeviceGroupIDs 
	{
		public static readonly System.Guid		PinnacleSC1000 = new System.Guid("{97E43425-7B9B-45d8-8784-22D51D8F95BD}");
		/// <summary>
		/// Alias of the field above; the textual-order rule for static initializers applies here
		/// too.
		/// </summary>
		public static readonly System.Guid		ElrenoSC1000 = PinnacleSC1000;
		public static readonly System.Guid		PinnacleSC200 = new System.Guid("{4360472F-3DC9-4297-85C1-6A7A6272B34B}");
		public static readonly System.Guid		ElrenoSC200 = PinnacleSC200;
		public static readonly System.Guid		CreativeZenVision = new System.Guid("{22399184-58D5-41fa-A8ED-D5069C6AB6E3}");
		public static readonly System.Guid		CreativeZenVisionM  = new System.Guid("{07025411-F357-425a-8CD2-7B59CA5F4333}");
		public static readonly System.Guid		ArchosAV700TV = new Guid("{3E9B28BC-8CD0-4b11-BC27-D7EEF90B7F6D}");
		public static readonly System.Guid		ArchosAV500 = new Guid("{53B60E14-03A2-4eb4-AF35-27A0625C8885}");
		public static readonly System.Guid		ArchosGmini500 = new Guid("{31BBDED9-467E-4116-A709-A090E39CBFF6}");
		public static readonly System.Guid		ArchosGmini402 = new Guid("{F1E50E44-2B67-4830-ADFF-FA9C1D2F293A}");
		public static readonly System.Guid		SonyPSP = new Guid("{6E8865DE-D2C7-464d-9895-2A24D5DE6A8C}");
		public static readonly System.Guid		AppleIPod = new Guid("{DCC51F62-81DB-4162-A9F1-AF74B3C26CEB}");
	}

	/// <summary>
	/// These group identifiers are plain strings rather than GUIDs, so they are compared as text,
	/// not against the DeviceGroupIDs values.
	/// </summary>
	public class GroupIDs 
	{
		public static readonly string			CD_DVD = "CD_DVD";
		public static readonly string			Cellphone = "Cellphone";
	}

	public class DeviceNames
	{
		public static readonly string			PinnacleSC1000 = "ShowCenter 1000b/g";
		public static readonly string			ElrenoSC1000 = PinnacleSC1000;
		public static readonly string			PinnacleSC200 = "ShowCenter 200";
		public static readonly string			ElrenoSC200 = PinnacleSC200;
		public static readonly string			CreativeZenVision =  "Creative® ZEN Vision";
		public static readonly string			CreativeZenVisionM  = "Creative® ZEN Vision:M";
		public static readonly string			ArchosAV700TV = "Archos™ AV 700 TV";
		public static readonly string			ArchosAV500 = "Archos™ AV 500";
		public static readonly string			ArchosGmini500 = "Archos™ Gmini 500";
		public static readonly string			ArchosGmini402 = "Archos™ Gmini 402";
		public static readonly string			SonyPSP = "Sony® PSP™";
		public static readonly string			AppleIPod = "Apple® iPod®";
	}

	/// <summary>
	/// Entries use the Windows "USB\VID_xxxx&amp;PID_xxxx" hardware-ID form, kept as verbatim
	/// strings so the backslash stays literal. Some entries hold the literal text "invalid" instead
	/// of a hardware ID.
	/// </summary>
	public class DeviceUSBIDs
	{
		public static readonly string			PinnacleSC1000 = "invalid";
		public static readonly string			ElrenoSC1000 = PinnacleSC1000;
		public static readonly string			PinnacleSC200 = "invalid";
		public static readonly string			ElrenoSC200 = PinnacleSC200;
		public static readonly string			CreativeZenVision = @"USB\VID_041E&PID_411F";
		public static readonly string			CreativeZenVisionM = @"USB\VID_041E&PID_413E";
		public static readonly string			ArchosAV700TV = @"USB\VID_0E79&PID_1143";
		public static readonly string			ArchosAV500 = @"USB\VID_0E79&PID_1129";
		public static readonly string			ArchosGmini500 = @"USB\VID_0E79&PID_112D";
		public static readonly string			ArchosGmini402 = @"USB\VID_0E79&PID_1141";
		public static readonly string			SonyPSP = "invalid";
		public static readonly string			AppleIPod = @"USB\VID_05AC&PID_1209";
	}

	/// <summary>
	/// Each value is a distinct single bit (0x01, 0x02 and 0x100 through 0x8000), so several
	/// devices can be OR-combined into one ProfileFlags mask and tested one at a time. A new device
	/// needs a bit not used here.
	/// </summary>
	public class DeviceProfileFlags
	{
		public static readonly ProfileFlags		PinnacleSC1000 = (ProfileFlags)(0x01);
		public static readonly ProfileFlags		ElrenoSC1000 = PinnacleSC1000;
		public static readonly ProfileFlags		PinnacleSC200 = (ProfileFlags)(0x02);
		public static readonly ProfileFlags		ElrenoSC200 = PinnacleSC200;
		public static readonly ProfileFlags		CreativeZenVision = (ProfileFlags)(0x400);
		public static readonly ProfileFlags		CreativeZenVisionM = (ProfileFlags)(0x800);
		public static readonly ProfileFlags		ArchosAV700TV = (ProfileFlags)(0x1000);
		public static readonly ProfileFlags		ArchosAV500 = (ProfileFlags)(0x2000);
		public static readonly ProfileFlags		ArchosGmini500 = (ProfileFlags)(0x4000);
		public static readonly ProfileFlags		ArchosGmini402 = (ProfileFlags)(0x8000);
		public static readonly ProfileFlags		SonyPSP = (ProfileFlags)(0x100);
		public static readonly ProfileFlags		AppleIPod = (ProfileFlags)(0x200);
	}

	/// <summary>
	/// device check helper
	/// </summary>
	public class TranscodeCheckerHelper
	{
		/// <summary>
		/// returns the available deviceclasses
		/// </summary>
		/// <returns>IDeviceTranscodeCheck[] - array of the available devices</returns>
		public static IDeviceTranscodeCheck[] GetDeviceTranscodeChecker()
		{
			// Each call creates fresh instances, so objects returned by two calls are never the
			// same ones.
			ArrayList classes = GetClasses(typeof(IDeviceTranscodeCheck));
			// ToArray(Type) builds an array of the element type passed in, which is what makes the
			// cast to the interface array succeed.
			return (IDeviceTranscodeCheck[])classes.ToArray(typeof(IDeviceTranscodeCheck));
		}

		public static IProfileRegistrationHandler[] GetProfileRegistrationHandler()
		{
			ArrayList classes = GetClasses(typeof(IProfileRegistrationHandler));
			return (IProfileRegistrationHandler[])classes.ToArray(typeof(IProfileRegistrationHandler));
		}

		/// <summary>
		/// Returns one new instance of every public type in this assembly that implements or
		/// derives from searchType. The order is that of GetExportedTypes.
		/// </summary>
		private static ArrayList GetClasses(Type searchType)
		{
			ArrayList ret = new ArrayList();
			// Only exported (public) types of the assembly holding this code are searched;
			// implementations in other assemblies are never found.
			Type[] types = Assembly.GetExecutingAssembly().GetExportedTypes();
			
			foreach(Type iT in types)
			{
				// IsAssignableFrom is true for a type tested against itself, and an interface
				// cannot be instantiated, so the search type itself is skipped.
				if (iT.Equals(searchType))
					continue;

				if (searchType.IsAssignableFrom(iT))
				{
					// Every matching type must be concrete with a public parameterless
					// constructor. Otherwise CreateInstance throws, the exception leaves this
					// method, and the caller gets no list at all.
					object obj = Activator.CreateInstance(iT);
					ret.Add(obj);
				}
			}
			return ret;
		}
	}
}
