using System;

using WELTETIX.Transcode;
using WELTETIX.BaseMedia;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.Mobile
{
    /// <summary>
    /// Determines if the media is supported by the device using the same QUASL Profile ID's
    /// Used if the media is not from the DataAdapter and does not have storage or properties
    /// </summary>
    public class TranscodeCheckerArchosGmini402 : IDeviceTranscodeCheck, IProfileRegistrationHandler
	{
		/// <summary>
		/// Every member forwards to StaticTranscodeCheckerArchosGmini402. The static class holds
		/// the rules and registration, and this instance only exposes them through
		/// IDeviceTranscodeCheck and IProfileRegistrationHandler.
		/// </summary>
		public ProfileFlags ProfileFlags 
		{
			get { return StaticTranscodeCheckerArchosGmini402.ProfileFlags; }
		}
		public Version Version 
		{
			get { return StaticTranscodeCheckerArchosGmini402.Version; }
		}
		public string DisplayName 
		{
			get { return StaticTranscodeCheckerArchosGmini402.DisplayName; }
		}
		public Guid GroupID 
		{
			get { return StaticTranscodeCheckerArchosGmini402.GroupID; }
		}
		public bool IsSupported(MediaTypes mt) 
		{
			return StaticTranscodeCheckerArchosGmini402.IsSupported(mt);
		}
		public bool IsSupported(IPMediaItem Item)
		{
			return StaticTranscodeCheckerArchosGmini402.IsSupported(Item);
		}
		
        public Version ProfilesVersion 
        {
            get { return StaticTranscodeCheckerArchosGmini402.ProfilesVersion; }
        }
        /// <summary>
        /// Registration uses the static ProfilesVersion, so the version check matches this
        /// property.
        /// </summary>
        public void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags)
        {
            StaticTranscodeCheckerArchosGmini402.HandleProfileRegistration(manager, flags);
        }
	}
}
