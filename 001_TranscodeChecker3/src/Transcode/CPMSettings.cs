/*
 * Bundles five dictionaries of compression profile state into one serializable value: internal and
 * custom profiles keyed by Guid, internal groups, group-to-profile-Guid links and default group
 * mappings.
 */
using System;
using System.Collections.Generic;

namespace WELTETIX.Transcode
{
    [Serializable]
    internal struct CPMSettings
    {
        /// <summary>
        /// The given references are stored as they are, with no copy and no null check. Since this
        /// is a struct, copies share the same dictionaries, and the default value leaves all five
        /// null.
        /// </summary>
        public CPMSettings(
            Dictionary<Guid,CompressionProfile> internalProfiles,
            Dictionary<string,CompressionProfileGroup> internalGroups,
            Dictionary<Guid,CompressionProfile> customProfiles,
            Dictionary<string,List<Guid>> groupProfileLinks,
            Dictionary<string, string> defaultProfileGroups)
        {
            InternalProfiles = internalProfiles;
            InternalGroups = internalGroups;
            CustomProfiles = customProfiles;
            GroupProfileLinks = groupProfileLinks;
            DefaultProfileGroups = defaultProfileGroups;
        }

        public Dictionary<Guid,CompressionProfile> InternalProfiles;
        public Dictionary<string,CompressionProfileGroup> InternalGroups;
        public Dictionary<Guid,CompressionProfile> CustomProfiles;
        public Dictionary<string, List<Guid>> GroupProfileLinks;
        public Dictionary<string, string> DefaultProfileGroups;
    }
}
