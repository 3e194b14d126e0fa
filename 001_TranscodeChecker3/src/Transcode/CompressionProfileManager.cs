/*
 * Keeps a registry of compression profiles, hierarchical profile groups, links between them and
 * per-media default groups, and picks the best-fitting profile for a media item. Groups are
 * dot-delimited IDs stored uppercase, and lookups match them segment by segment with "*" as a
 * one-segment wildcard. Every mutating call rewrites the whole state to one binary settings file,
 * which the constructor reads back before the registration handlers run. Profiles are cloned on
 * the way in and out, so callers work on copies; the only exception is
 * UpdateSmartCompressionProfile.
 */
using System;
using System.Collections.Generic;
using WELTETIX.BaseMedia;
using WELTETIX.QUASL;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using WELTETIX.Mobile;
using WELTETIX.Misc.Util;
using System.Drawing;

namespace WELTETIX.Transcode
{
    /// <summary>
    /// Process-wide singleton. Its state lives in five dictionaries that are saved and loaded
    /// together as one CPMSettings object.
    /// </summary>
    [Serializable]
    public class CompressionProfileManager
    {
        #region public static

        // internal codec group names
        private const string c_Audio = "Audio";
        private const string c_Video = "Video";
        private const string c_Image = "Image";

        /// <summary>
        /// Create the single-instance global CompressionManager
        /// </summary>
        /// <param name="SettingsDir">The path to the settings directory to use</param>
        public static void CreateGlobalInstance(string SettingsDir)
        {
            // The type object is the lock shared with GlobalInstance. Creating the instance and
            // reading it therefore cannot race.
            lock (typeof(CompressionProfileManager))
            {
                // Call this before anything reads GlobalInstance. The getter lazily builds an
                // instance with the default directory, and this check would then throw.
                if (s_Instance != null)
                {
                    throw new Exception("CompressionProfileManager GlobalInstance already exists.");
                }
                s_Instance = new CompressionProfileManager(SettingsDir);
            }
        }

        /// <summary>
        /// Return the single-instance global CompressionManager (may be null)
        /// </summary>
        public static CompressionProfileManager GlobalInstance
        {
            get
            {
                lock (typeof(CompressionProfileManager))
                {
                    if (s_Instance == null)
                    {
                        // Lazy fallback: no settings directory was supplied, so SettingsFilePath
                        // resolves to the default folder.
                        s_Instance = new CompressionProfileManager(null);
                    }
                    return s_Instance;
                }
            }
        }


        #endregion

        #region Construction, Destruction

        /// <summary>
        /// Create CompressionProfileManager with default settings
        /// </summary>
        /// <param name="settingsDir">Defines the settings directory to use. If null then the default path is used</param>
        private CompressionProfileManager(string settingsDir)
        {
            // Empty dictionaries are created first, so the manager is usable if LoadSettings
            // fails. On success LoadSettings replaces all five with the loaded ones.
            m_SettingsDir = settingsDir;
            m_InternalProfiles = new Dictionary<Guid, CompressionProfile>();
            m_InternalGroups = new Dictionary<string, CompressionProfileGroup>();
            m_CustomProfiles = new Dictionary<Guid, CompressionProfile>();
            m_DefaultProfileGroups = new Dictionary<string, string>();
            m_GroupProfileLinks = new Dictionary<string, List<Guid>>();

            LoadSettings();

            // Handlers run after loading, so the groups and profiles they register add to the
            // persisted state. RegisterGroup and RegisterProfile throw on duplicates, so handlers
            // must check first when the data may already be present.
            IProfileRegistrationHandler[] arrHandler = TranscodeCheckerHelper.GetProfileRegistrationHandler();
            foreach (IProfileRegistrationHandler Handler in arrHandler)
            {
                Handler.HandleProfileRegistration(this, HandleProfileRegistrationFlags.Register);
            }
        }

        #endregion

        #region Public Methods

        public void RegisterGroup(string groupID, string displayName)
        {
            RegisterGroup(groupID, displayName, new Version(0, 0));
        }

        /// <summary>
        /// IDs are uppercased here and in every lookup, which makes group IDs case-insensitive. For
        /// example, "Root.Video" and "ROOT.VIDEO" are the same key.
        /// </summary>
        public void RegisterGroup(string groupID, string displayName, Version version)
        {
            groupID = groupID.ToUpper();
            if (m_InternalGroups.ContainsKey(groupID))
            {
                throw new ArgumentException("Group is already registered");
            }
            m_InternalGroups.Add(groupID, new CompressionProfileGroup(groupID, displayName, version));
            SaveSettings();
        }

        /// <summary>
        /// Does nothing if the group is unknown. Otherwise it removes every group whose ID starts
        /// with the given segments, the group itself and its subgroups, together with their profile
        /// links.
        /// </summary>
        public void UnregisterGroup(string groupID, bool bUnregisterGroupProfiles)
        {
            groupID = groupID.ToUpper();
            if (m_InternalGroups.ContainsKey(groupID) == false)
            {
                return;
            }

            if (bUnregisterGroupProfiles)
            {
                // GetCompressionProfileIDs matches by prefix, so this collects profiles linked to
                // subgroups as well. Only internal profiles are removed; custom profiles with
                // those IDs stay.
                IList<Guid> arrProfileIDs = this.GetCompressionProfileIDs(groupID);
                foreach (Guid uidProfile in arrProfileIDs)
                {
                    if (m_InternalProfiles.ContainsKey(uidProfile))
                    {
                        // we unregister only profiles in the given groups and all subgroups
                        m_InternalProfiles.Remove(uidProfile);
                    }
                }
            }

            // GetGroups matches segment prefixes, so this covers "A.B" and also "A.B.C" and
            // deeper.
            IList<CompressionProfileGroup> arrGroups = GetGroups(groupID);
            foreach (CompressionProfileGroup profileGroup in arrGroups)
            {
                if (m_GroupProfileLinks.ContainsKey(profileGroup.ID))
                {
                    // unlink all profiles in given and all subgroups
                    m_GroupProfileLinks.Remove(profileGroup.ID);
                }
                // unregister the given goup and all subgroups
                m_InternalGroups.Remove(profileGroup.ID);
            }

            SaveSettings();
        }

        public bool IsGroupRegistered(string groupID)
        {
            groupID = groupID.ToUpper();
            return m_InternalGroups.ContainsKey(groupID);
        }

        /// <summary>
        /// Return the registered profile group with ID
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public CompressionProfileGroup GetGroup(string groupID)
        {
            groupID = groupID.ToUpper();
            if (m_InternalGroups.ContainsKey(groupID))
            {
                return m_InternalGroups[groupID];
            }
            // Unknown IDs return the shared Empty sentinel rather than null. Callers compare
            // against CompressionProfileGroup.Empty, as RegisterProfileWithGroup does.
            return CompressionProfileGroup.Empty;
        }

        /// <summary>
        /// Return all matching profile groups which are defined as a *.-delimted path
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public IList<CompressionProfileGroup> GetGroups(string query)
        {
            // Uppercasing happens before matching, so a null query throws here.
            query = query.ToUpper();
            List<CompressionProfileGroup> arrResult = new List<CompressionProfileGroup>();
            foreach (KeyValuePair<string, CompressionProfileGroup> kvp in m_InternalGroups)
            {
                if (IsGroupMatch(kvp.Key, query))
                {
                    arrResult.Add(kvp.Value);
                }
            }
            return arrResult;
        }

        public void RegisterProfile(CompressionProfile profile)
        {
            if (m_InternalProfiles.ContainsKey(profile.ID))
            {
                throw new ArgumentException("Profile is already registered");
            }
            // internal profiles are copied
            m_InternalProfiles.Add(profile.ID, (CompressionProfile)profile.Clone());
            SaveSettings();
        }

        public void UnregisterProfile(Guid profileID)
        {
            if (m_InternalProfiles.ContainsKey(profileID))
            {
                m_InternalProfiles.Remove(profileID);
            }
            SaveSettings();
        }

        /// <summary>
        /// Custom profiles live in their own dictionary. GetCompressionProfile looks them up only
        /// after the internal profiles, so an internal profile with the same ID hides a custom one.
        /// </summary>
        public void RegisterCustomProfile(CompressionProfile profile)
        {
            if (m_CustomProfiles.ContainsKey(profile.ID))
            {
                throw new ArgumentException("Group is already registered");
            }
            // custom profiles are copied
            m_CustomProfiles.Add(profile.ID, (CompressionProfile)profile.Clone());
            SaveSettings();
        }

        public void UnregisterCustomProfile(Guid profileID)
        {
            if (m_CustomProfiles.ContainsKey(profileID))
            {
                m_CustomProfiles.Remove(profileID);
            }
            SaveSettings();
        }

        /// <summary>
        /// Checks whether the given profile (identified by profile) is still registered
        /// </summary>
        /// <param name="profileID"></param>
        public bool IsProfileRegistered(Guid profileID)
        {
            // check for profile ID
            if (m_InternalProfiles.ContainsKey(profileID))
            {
                return true;
            }
            
            // check for profile also (legacy support)
            if (m_InternalProfiles.ContainsKey(profileID))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the registered profile with the given smart compression profile
        /// </summary>
        /// <param name="Profile"></param>
        public void UpdateSmartCompressionProfile(SmartCompressionProfile Profile)
        {
            if (Profile == null || m_InternalProfiles.ContainsKey(Profile.ID) == false)
            {
                throw new ArgumentException("Unknown Profile", "Profile");
            }
            // The caller's object itself is stored. Any later change the caller makes to Profile
            // is visible to every later GetCompressionProfile clone and to the next save.
            m_InternalProfiles[Profile.ID] = Profile; // internal profiles are NOT copied!
            SaveSettings();
        }

        /// <summary>
        /// Compression profile factory returning a new instance of the given profile preset
        /// </summary>
        /// <param name="profileID"></param>
        /// <returns></returns>
        public CompressionProfile GetCompressionProfile(Guid profileID)
        {
            // Returns a fresh clone on every call, so callers may change the result freely.
            // Returns null when the ID is found in neither dictionary.
            if (m_InternalProfiles.ContainsKey(profileID))
            {
                return (CompressionProfile) m_InternalProfiles[profileID].Clone(); //internal profiles are copied
            }
            if (m_CustomProfiles.ContainsKey(profileID))
            {
                return (CompressionProfile)m_CustomProfiles[profileID].Clone(); // custom profiles are copied
            }
            return null;
        }

        /// <summary>
        /// Query the list of available profile IDs for a given group
        /// </summary>
        /// <param name="groupQuery"></param>
        /// <returns></returns>
        public IList<Guid> GetCompressionProfileIDs(string groupQuery)
        {
            groupQuery = groupQuery.ToUpper();
            List<Guid> arrProfileIDsGroup = new List<Guid>();

            // Walks the link table rather than the group table. Links to groups that were never
            // registered are still found, and a profile linked to several matching groups appears
            // once per group.
            foreach (KeyValuePair<string, List<Guid>> group in m_GroupProfileLinks)
            {
                if (IsGroupProfileMatch(group.Key, groupQuery) == true)
                {
                    List<Guid> arrProfileIDs = group.Value;
                    if (arrProfileIDs != null)
                    {
                        foreach (Guid ProfileID in arrProfileIDs)
                        {
                            arrProfileIDsGroup.Add(ProfileID);
                        }
                    }
                }
            }

            return arrProfileIDsGroup;
        }

        /// <summary>
        /// This method returns all CompressionProfile objects registered for the given query
        /// </summary>
        /// <param name="groupQuery"></param>
        /// <returns></returns>
        public CompressionProfile[] GetCompressionProfiles(string groupQuery)
        {
            // IDs whose profile no longer exists (GetCompressionProfile returns null) are skipped.
            // The result can therefore be shorter than the ID list.
            groupQuery = groupQuery.ToUpper();
            IList<Guid> arrProfileIDs = GetCompressionProfileIDs(groupQuery);
            List<CompressionProfile> result = new List<CompressionProfile>(arrProfileIDs.Count);
            for (int i = 0; i < arrProfileIDs.Count; i++)
            {
                CompressionProfile profile = this.GetCompressionProfile(arrProfileIDs[i]);
                if (profile != null)
                {
                    result.Add(profile.Clone() as CompressionProfile);
                }
            }
            return result.ToArray();
        }

        public void RegisterProfileWithGroup(Guid profileID, string groupID)
        {
            groupID = groupID.ToUpper();
            CompressionProfileGroup group = this.GetGroup(groupID);
            // The group and profile checks only write trace output. The link below is stored even
            // when either one is unknown.
            if (group == CompressionProfileGroup.Empty)
            {
                PTrace.DERR("Unknown Group");
            }
            else
            {
                CompressionProfile profile = this.GetCompressionProfile(profileID);
                if (profile == null)
                {
                    PTrace.DERR("Unknown Profile");
                }
                else
                {
                    PTrace.D1(string.Format("Link Profile {0} with Group {1}", profile.ToString(), group.ToString()));
                }
            }

            List<Guid> arrProfiles = null;
            if (m_GroupProfileLinks.ContainsKey(groupID))
            {
                arrProfiles = m_GroupProfileLinks[groupID];
            }
            else
            {
                arrProfiles = new List<Guid>();
                m_GroupProfileLinks.Add(groupID, arrProfiles);
            }
            //check if the list already contains the given profileID, if not link the profile with the group
            int idx = arrProfiles.IndexOf(profileID);
            if (idx < 0)
            {
                arrProfiles.Add(profileID);
            }
            SaveSettings();
        }

        public void UnregisterProfileWithGroup(Guid profileID, string groupID)
        {
            groupID = groupID.ToUpper();
            // Saves only when the group has a link list. Removing an ID that is not in the list
            // leaves it unchanged.
            if (m_GroupProfileLinks.ContainsKey(groupID))
            {
                List<Guid> arrProfiles = m_GroupProfileLinks[groupID];
                arrProfiles.Remove(profileID);
                SaveSettings();
            }
        }

        public void SetDefaultProfileGroup(string mediaGroupID, string profileGroup)
        {
            mediaGroupID = mediaGroupID.ToUpper();
            profileGroup = profileGroup.ToUpper();
            // Adds or replaces the mapping. Both IDs are uppercased, so later lookups are
            // case-insensitive.
            if (m_DefaultProfileGroups.ContainsKey(mediaGroupID) == false)
            {
                m_DefaultProfileGroups.Add(mediaGroupID, profileGroup);
            }
            else
            {
                m_DefaultProfileGroups[mediaGroupID] = profileGroup;
            }
            SaveSettings();
        }

        public string GetDefaultProfileGroup(string mediaGroupID)
        {
            mediaGroupID = mediaGroupID.ToUpper();
            if (m_DefaultProfileGroups.ContainsKey(mediaGroupID) == false)
            {
                // in case of no default profile group defined, return the first item of the registered groups (if it exists)
                IList<CompressionProfileGroup> arrGroup = GetGroups(mediaGroupID);
                if (arrGroup.Count > 0)
                {
                    return arrGroup[0].ID;
                }
                return null;
            }
            return m_DefaultProfileGroups[mediaGroupID];
        }

        public string GetGroupNameForMediaType(MediaTypes MediaType)
        {
            // These group names are mixed case, but every lookup method uppercases its argument
            // before use.
            switch (MediaType)
            {
                case MediaTypes.Audio:
                    return c_Audio;
                case MediaTypes.Video:
                    return c_Video;
                case MediaTypes.Image:
                    return c_Image;
            }
            return null;
        }

        /// <summary>
        /// return the profile which has the "smallest difference" or is the best fit
        /// </summary>
        /// <param name="Src"></param>
        /// <param name="CodecGroup"></param>
        /// <returns></returns>
        public ProfileFitQuality GetBestFitProfile(
            IPMediaItem      Src,
            string           CodecGroup,
            out CompressionProfile DestProfile,
            out Rectangle    SrcRect,
            out Rectangle    DstRect)
        {
            // Returns Failed with a null DestProfile and empty rectangles when the codec group has
            // no profiles. For video, it also returns Failed when Src does not expose video
            // properties.
            CodecGroup = CodecGroup.ToUpper();
            ProfileFitQuality fitQuality = ProfileFitQuality.Failed;
            DestProfile = null;
            SrcRect = Rectangle.Empty;
            DstRect = Rectangle.Empty;

            CompressionProfile[] arrProfiles = GetCompressionProfiles(CodecGroup);
            if (arrProfiles.Length == 0)
            {
                return fitQuality;
            }

            // Audio takes no fitting: the first profile in the group is returned as an exact fit.
            if (Src.MediaType == MediaTypes.Audio)
            {
                DestProfile = arrProfiles[0];
                return ProfileFitQuality.ExactFit;
            }

            if (Src.MediaType == MediaTypes.Image)
            {
                DestProfile = arrProfiles[0];
                if (DestProfile is SmartCompressionProfile)
                {
                    IPPropertiesImage imgProps = Src as IPPropertiesImage;
                    SmartCompressionProfile SmartProfile = DestProfile as SmartCompressionProfile;
                    Size szProfile = SmartProfile.SmartSize;
                    Size szNewSize = Size.Empty;
                    // A smart size of int.MaxValue on both sides means "keep the source size".
                    if (szProfile.Height == int.MaxValue && szProfile.Width == int.MaxValue)
                    {
                        szNewSize = new Size(imgProps.iWidth, imgProps.iHeight);
                    }
                    else
                    {
                        // Scales by the larger of the two shrink factors so the image fits inside
                        // the smart size and keeps its proportions. Example: 1920x1080 into
                        // 640x480 gives factors 3 and 2.25, so the divisor is 3 and the size is
                        // 640x360.
                        double dkx = (double)imgProps.iWidth / szProfile.Width;
                        double dky = (double)imgProps.iHeight / szProfile.Height;
                        double dkBest = Math.Max(dkx, dky);
                        szNewSize = new Size((int)Math.Round((double)imgProps.iWidth / dkBest),
                                             (int)Math.Round((double)imgProps.iHeight / dkBest));
                    }
                    // The computed size is written onto the profile that is returned, which is
                    // already a clone from GetCompressionProfiles.
                    DestProfile[CompressionProfile.Param_IWidth] = (double)szNewSize.Width;
                    DestProfile[CompressionProfile.Param_IHeight] = (double)szNewSize.Height;
                }
                return ProfileFitQuality.ExactFit;
            }

            IPPropertiesVideo VideoProps = Src as IPPropertiesVideo;
            if (VideoProps == null)
            {
                return fitQuality;
            }

            double dPAR = VideoProps.vAspectRatio;
            // A pixel aspect ratio of 0 is treated as square pixels. The display width is the
            // stored width times the PAR. Example: 720x576 with PAR 1.0667 gives 768x576, a ratio
            // of about 1.333.
            if (dPAR == 0) dPAR = 1;
            Size szRatioVideo = new Size((int)((double)VideoProps.vWidth * dPAR), VideoProps.vHeight);
            double dRatioVideo = (double)szRatioVideo.Width / szRatioVideo.Height;
            SrcRect = new Rectangle(0, 0, VideoProps.vWidth, VideoProps.vHeight);

            // The first pass needs exact double equality between the profile's ratio and the video
            // ratio. Every profile in the group must hold an AspectRatio under Param_VAspectRatio,
            // or the cast throws.
            foreach (CompressionProfile prof in arrProfiles)
            {
                AspectRatio profAR = (AspectRatio)prof[CompressionProfile.Param_VAspectRatio];
                if (profAR.Ratio == dRatioVideo)
                {
                    DestProfile = prof;
                    fitQuality = ProfileFitQuality.ExactFit;
                    break;
                }
            }

            if (fitQuality == ProfileFitQuality.Failed)
            {
                double dClosest = double.MaxValue;
                foreach (CompressionProfile prof in arrProfiles)
                {
                    AspectRatio profAR = (AspectRatio)prof[CompressionProfile.Param_VAspectRatio];
                    double dDiff = Math.Abs(dRatioVideo - profAR.Ratio);
                    // Only profiles at most 5% wider than the video count as candidates; the
                    // nearest of these wins. Example: for a video ratio of 1.333 the limit is 1.4,
                    // so a 1.778 profile is skipped and a 1.25 profile (diff 0.083) is chosen.
                    if ((profAR.Ratio <= dRatioVideo + dRatioVideo*0.05) &&
                        (dDiff < dClosest))
                    {
                        dClosest = dDiff;
                        DestProfile = prof;
                    }
                }
                // If no profile passes the 5% limit, dClosest stays at double.MaxValue. The first
                // profile is used, and the ratio test below then yields Fit.
                if (DestProfile == null) // check if we could still not determine the right profile - no problem, use first one defined
                {
                    DestProfile = arrProfiles[0];
                }
                // The difference is measured relative to the video ratio. In the example above,
                // 0.083 / 1.333 is about 0.0625, so the result is GoodFit.
                if ((dClosest/dRatioVideo) < 0.1) // less than 10% delta then we still descript it as a good fit
                {
                    fitQuality = ProfileFitQuality.GoodFit;
                }
                else
                {
                    fitQuality = ProfileFitQuality.Fit;
                }
            }

            // DstRect still holds the Empty value set at entry, so this block runs whenever a
            // profile was chosen.
            if (DstRect == Rectangle.Empty && DestProfile != null)
            {                
                // compute destination rectangle to keep destination aspect ratio
                int destWidth = (int)(double)DestProfile[CompressionProfile.Param_VWidth];
                int destHeight = (int)(double)DestProfile[CompressionProfile.Param_VHeight];
                DstRect.Width = destWidth;
                // First tries full destination width with the height derived from the video ratio.
                // Example: 1280x720 (ratio 1.778) into 640x366 gives height 360. The gap of 6/366,
                // about 1.6%, is within 2%, so the height is stretched to 366.
                DstRect.Height = (int)(DstRect.Width / dRatioVideo);
                
                if (DstRect.Height <= destHeight)
                {
                    // check if we can still align the height to the full height (if relative delta <= 2%), (removes aliasing on the horizontal edges of the video)
                    if (((double)(destHeight - DstRect.Height) / (double)destHeight) <= 0.02)
                    {
                        DstRect.Height = destHeight;
                    }
                }
                else
                {
                    // height too low, so width is cropped, buttom and top cropping will occur
                    DstRect.Height = destHeight;
                    // The derived height does not fit, so the height is pinned and the width
                    // derived instead. Example: ratio 1.25 into 640x360 gives height 360 and width
                    // 450; 190/640 is above 2%, so it stays 450.
                    DstRect.Width = (int)(DstRect.Height * dRatioVideo);
                    if (((double)(destWidth - DstRect.Width) / (double)destWidth) <= 0.02)
                    {
                        DstRect.Width = destWidth;
                    }
                }

                // Centers the rectangle inside the destination frame. In the 450-wide example, X =
                // (640 - 450) / 2 = 95 and Y = 0, which leaves side bars.
                DstRect.X = (int)(destWidth - DstRect.Width) / 2;
                DstRect.Y = (int)(destHeight - DstRect.Height) / 2;
            }

            SmartCompressionProfile smartProfile = DestProfile as SmartCompressionProfile;
            // A SmartFramerate of 0 means the rate is still open. Without Param_VFrameRateRanges
            // the value stays 0.
            if (smartProfile != null && smartProfile.SmartFramerate == 0)
            {
                double dFps = VideoProps.vFrameRate;
                if (smartProfile.Contains(CompressionProfile.Param_VFrameRateRanges))
                {
                    // there is a range to search for the best matching frame rate
                    double dDifference = double.MaxValue;
                    double dNewFps = 0;

                    object[] ranges = (object[])smartProfile[CompressionProfile.Param_VFrameRateRanges];
                    // Each entry is either a fixed rate or a ParamRange. The candidate closest to
                    // the source rate wins. Example: for a source of 29.97 with fixed rates 25 and
                    // 30, 30 is chosen (diff 0.03).
                    foreach (object r in ranges)
                    {
                        if (r is double)
                        {
                            double fps = (double)r;
                            if (fps == 0)
                            {
                                // fps 0 means "keep fps"
                                continue;
                            }
                            double diff = Math.Abs(fps - dFps);
                            if (diff < dDifference)
                            {
                                dDifference = diff;
                                dNewFps = fps;
                            }
                        }
                        else if (r is ParamRange)
                        {
                            ParamRange range = (ParamRange)r;
                            // The range supplies its own nearest value, rounded by the range. That
                            // value then competes with the fixed rates on distance to the source
                            // rate.
                            double fps = range.GetNearestMatch(dFps, ParamRange.NearestMatchMode.Round);
                            double diff = Math.Abs(fps - dFps);
                            if (diff < dDifference)
                            {
                                dDifference = diff;
                                dNewFps = fps;
                            }
                        }
                    }
                    // If every entry is a fixed 0, dNewFps stays 0, which leaves the rate unset.
                    smartProfile.SmartFramerate = dNewFps;
                }
            }
            return fitQuality;
        }

        #endregion

        #region Private Methods

        private void LoadSettings()
        {
            FileStream fo = null;
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                // The binder limits which types the formatter may create while reading the file.
                bf.Binder = new KnownTypesBinder();
                fo = new FileStream(SettingsFilePath, FileMode.Open);
                CPMSettings Settings = (CPMSettings)bf.Deserialize(fo);

                // The loaded dictionaries replace the empty ones wholesale. On any failure, such
                // as a missing file on first start, the error is traced and the empty state from
                // the constructor remains.
                m_InternalProfiles = Settings.InternalProfiles;
                m_InternalGroups = Settings.InternalGroups;
                m_CustomProfiles = Settings.CustomProfiles;
                m_GroupProfileLinks = Settings.GroupProfileLinks;
                m_DefaultProfileGroups = Settings.DefaultProfileGroups;
                fo.Close();
            }

            catch (Exception e)
            {
                PTrace.DERR(e.ToString());
            }
            finally
            {
                if (fo != null)
                {
                    fo.Close();
                }
            }
        }

        private void SaveSettings()
        {
            try
            {
                // Creates the settings directory on demand, so the first save on a fresh machine
                // succeeds.
                string sFilePath = SettingsFilePath;
                string sDirectory = Path.GetDirectoryName(sFilePath);
                if (!Directory.Exists(sDirectory))
                {
                    Directory.CreateDirectory(sDirectory);
                }

                BinaryFormatter bf = new BinaryFormatter();
                // Errors are only traced, so a failed save leaves the in-memory state changed but
                // not persisted.
                FileStream fo = new FileStream(sFilePath, FileMode.OpenOrCreate);

                // All five dictionaries are written as one object on every save. This order must
                // match the fields LoadSettings reads back.
                CPMSettings Settings = new CPMSettings(m_InternalProfiles, m_InternalGroups, m_CustomProfiles, m_GroupProfileLinks, m_DefaultProfileGroups);

                bf.Serialize(fo, Settings);

                fo.Close();
            }
            catch (Exception e)
            {
                PTrace.DERR(e.ToString());
            }
        }

        private string SettingsFilePath
        {
            get
            {
                string sDir = m_SettingsDir;
                if (sDir == null)
                {
                    // With no settings directory supplied, a fixed subfolder of the common
                    // application data folder is used for all users.
                    sDir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WELTETIX Systems"), "TranscodeServer");
                }
                return Path.Combine(sDir, "CompressionProfileManager3.data");
            }
        }

        /// <summary>
        /// Segment-wise prefix match: query "ROOT.*" matches "ROOT.VIDEO" and "ROOT.VIDEO.GPP" but
        /// not "ROOT". An empty query matches only single-segment (root) IDs.
        /// </summary>
        private bool IsGroupMatch(string path, string query)
        {
            string[] arrSplitPath = path.Split(new char[] { '.' });
            if (query == null || query.Length == 0)
            {
                return (arrSplitPath.Length == 1); // query IS root (path must be root too)
            }
            string[] arrSplitQuery = query.Split(new char[] { '.' });

            if (arrSplitPath.Length < arrSplitQuery.Length)
            {
                return false;
            }

            for (int i = 0; i < arrSplitQuery.Length; i++)
            {
                if (arrSplitQuery[i] == "*")
                {
                    continue;
                }
                if (arrSplitQuery[i] != arrSplitPath[i])
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsGroupProfileMatch(string path, string query)
        {
            string[] arrSplitPath = path.Split(new char[] { '.' });
            // Unlike IsGroupMatch, an empty query or a lone "*" matches every group, so a query of
            // "*" lists profiles from every linked group.
            if (query == null || query.Length == 0 || query == "*")
            {
                return true;
            }
            string[] arrSplitQuery = query.Split(new char[] { '.' });

            // A query with more segments than the path can never match; otherwise the path only
            // has to start with the query's segments.
            if (arrSplitPath.Length < arrSplitQuery.Length)
            {
                return false;
            }

            for (int i = 0; i < arrSplitQuery.Length; i++)
            {
                if (arrSplitQuery[i] == "*")
                {
                    continue;
                }
                if (arrSplitQuery[i] != arrSplitPath[i])
                {
                    return false;
                }
            }
            return true;
        }

        private void CheckAndRegisterGroup(string root, string media, string codecGroup, string displayName)
        {
            // Builds a three-segment ID of root, media and codec group, and registers it only when
            // missing, which avoids RegisterGroup's duplicate exception.
            string groupID = string.Format("{0}.{1}.{2}", root, media, codecGroup); // root.[video|audio|image].GPP|Mobile|Quickstream|...
            if (this.IsGroupRegistered(groupID) == false)
            {
                this.RegisterGroup(groupID, displayName);
            }
        }

        private void Link(Guid profileID, string root, string media, string codecGroup)
        {
            // Uses the same three-segment ID pattern as CheckAndRegisterGroup, so both refer to
            // the same group.
            string groupID = string.Format("{0}.{1}.{2}", root, media, codecGroup); // root.[video|audio|image].GPP|Mobile|Quickstream|...
            this.RegisterProfileWithGroup(profileID, groupID);
        }

        #endregion
        
        #region Private Members

        /// <summary>
        /// Null means the default directory is used; see SettingsFilePath.
        /// </summary>
        private string m_SettingsDir;

        // Profiles are copied during registration
        private Dictionary<Guid, CompressionProfile> m_InternalProfiles;

        // Groups don't need cloning
        private Dictionary<string, CompressionProfileGroup> m_InternalGroups;

        // Profiles are copied during registration
        private Dictionary<Guid, CompressionProfile> m_CustomProfiles;

        // Groups don't need cloning
        private Dictionary<string, List<Guid>> m_GroupProfileLinks;

        /// <summary>
        /// Maps an uppercase media group ID to an uppercase profile group ID. When an entry is
        /// missing, GetDefaultProfileGroup falls back to the first matching group.
        /// </summary>
        private Dictionary<string, string> m_DefaultProfileGroups;

        // manager singleton
        private static CompressionProfileManager s_Instance;
        #endregion
    }
}
