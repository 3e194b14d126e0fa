/*
 * Exposes a device checker through the IDeviceTranscodeCheck and IProfileRegistrationHandler
 * interfaces by forwarding every property and method to the matching static member of
 * StaticTranscodeCheckerArchosAV500. Each instance holds no state, so any number of instances
 * behave identically.
 */
using System;

using WELTETIX.Transcode;
using WELTETIX.BaseMedia;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.Mobile
{
    /// <summary>
    /// Instances carry no fields, and every member returns or calls the static counterpart
    /// directly.
    /// </summary>
    public class TranscodeCheckerArchosAV500 : IDeviceTranscodeCheck, IProfileRegistrationHandler
	{
		public ProfileFlags ProfileFlags 
		{
			get { return StaticTranscodeCheckerArchosAV500.ProfileFlags; }
		}
		public Version Version 
		{
			get { return StaticTranscodeCheckerArchosAV500.Version; }
		}
		public string DisplayName 
		{
			get { return StaticTranscodeCheckerArchosAV500.DisplayName; }
		}
		public Guid GroupID 
		{
			get { return StaticTranscodeCheckerArchosAV500.GroupID; }
		}
		public bool IsSupported(MediaTypes mt) 
		{
			return StaticTranscodeCheckerArchosAV500.IsSupported(mt);
		}
		public bool IsSupported(IPMediaItem Item)
		{
			return StaticTranscodeCheckerArchosAV500.IsSupported(Item);
		}
		
        public Version ProfilesVersion 
        {
            get { return StaticTranscodeCheckerArchosAV500.ProfilesVersion; }
        }
        /// <summary>
        /// Registration goes straight to the static handler with the same manager and flags.
        /// </summary>
        public void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags)
        {
            StaticTranscodeCheckerArchosAV500.HandleProfileRegistration(manager, flags);
        }
	}
}
