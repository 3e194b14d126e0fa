/*
 * Lists the analog video standards that are left out of a video standard selection.
 */
using System.Collections.Generic;


namespace WELTETIX.TV.Helper {
    /// <summary>
    /// Helper functions for video standards.
    /// </summary>
    public class VideoStandardHelper {
        /// <summary>
        /// List of unwanted video standards in VideoStandardBox.
        /// </summary>
        public static IList<Interop.TaldeVel.tagAnalogVideoStandard> EnumBlacklist {
            get {
                List<Interop.TaldeVel.tagAnalogVideoStandard> s_EnumBlacklist;
                // A new list is built on each read, so a caller may change the returned list
                // without affecting later reads or other callers.
                s_EnumBlacklist = new List<Interop.TaldeVel.tagAnalogVideoStandard> {
					Interop.TaldeVel.tagAnalogVideoStandard.AnalogVideo_None,             // obscure
					Interop.TaldeVel.tagAnalogVideoStandard.AnalogVideoMask_MCE_NTSC,
					Interop.TaldeVel.tagAnalogVideoStandard.AnalogVideoMask_MCE_PAL,
					Interop.TaldeVel.tagAnalogVideoStandard.AnalogVideoMask_MCE_SECAM
				};
                return s_EnumBlacklist;
            }
        }
    }
}
