/*
 * Exposes the PSP transcode checker as an object that implements IDeviceTranscodeCheck and
 * IProfileRegistrationHandler. Each property and method forwards straight to
 * StaticTranscodeCheckerPSP, so every instance returns the same answers as the static checker. The
 * class keeps no state of its own.
 */
using System;
using System.Xml.Serialization;
using WELTETIX.Transcode;
using WELTETIX.BaseMedia;
using WELTETIX.QUASL;

namespace WELTETIX.Mobile
{
    public class TranscodeCheckerPSP : IDeviceTranscodeCheck, IProfileRegistrationHandler
    {
        #region Implement IDeviceTranscodeCheck

        /// <summary>
        /// PSP profile flags
        /// </summary>
        public ProfileFlags ProfileFlags
        {
            get { return StaticTranscodeCheckerPSP.ProfileFlags; }
        }
        public Version Version
        {
            get { return StaticTranscodeCheckerPSP.Version; }
        }
        public string DisplayName
        {
            get { return StaticTranscodeCheckerPSP.DisplayName; }
        }

        public Guid GroupID
        {
            get { return StaticTranscodeCheckerPSP.GroupID; }
        }

        /// <summary>
        /// This overload decides support from the media type alone. The IPMediaItem overload below
        /// decides from an item's properties, and the static checker answers both.
        /// </summary>
        public bool IsSupported(MediaTypes mt)
        {
            return StaticTranscodeCheckerPSP.IsSupported(mt);
        }

        /// <summary>
        /// Check whether "PSP" is supported with given item properties
        /// </summary>
        /// <param name="Item"></param>
        /// <returns></returns>
        public bool IsSupported(IPMediaItem Item)
        {
            return StaticTranscodeCheckerPSP.IsSupported(Item);
        }

        public Version ProfilesVersion
        {
            get
            {
                return StaticTranscodeCheckerPSP.ProfilesVersion;
            }
        }

        #endregion
        #region IProfileRegistrationHandler Members

        /// <summary>
        /// The manager and flags pass through unchanged, so registration behaves exactly as the
        /// static method does.
        /// </summary>
        public void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags)
        {
            StaticTranscodeCheckerPSP.HandleProfileRegistration(manager, flags);
        }

        #endregion
    }
}
