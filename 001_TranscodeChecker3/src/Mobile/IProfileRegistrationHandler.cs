/*
 * Defines a register or unregister choice and an interface that reports a profiles version and
 * applies that choice to a CompressionProfileManager.
 */
using System;
using WELTETIX.Transcode;

namespace WELTETIX.Mobile
{
    public enum HandleProfileRegistrationFlags
    {
        Register = 1,
        Unregister = 2
    }

    public interface IProfileRegistrationHandler
    {
        System.Version ProfilesVersion { get; }
        void HandleProfileRegistration(CompressionProfileManager manager, HandleProfileRegistrationFlags flags);
    }
}
