/*
 * Describes a device check: profile flags, version, display name, group ID, and support tests by
 * media type or by item.
 */
using System;
using WELTETIX.BaseMedia;

namespace WELTETIX.Mobile
{
    public interface IDeviceTranscodeCheck
    {
        ProfileFlags ProfileFlags { get; }
        Version Version { get; }
        string DisplayName { get; }
        Guid GroupID { get; }
        bool IsSupported(MediaTypes IT);
        bool IsSupported(IPMediaItem Item);
    }
  
}
