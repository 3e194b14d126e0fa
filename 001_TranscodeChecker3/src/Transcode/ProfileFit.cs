using System;
using WELTETIX.BaseMedia;
using WELTETIX.Misc.Util;

namespace WELTETIX.Transcode
{
    /// <summary>
    /// Each value is a single bit, so Dynamic and UserProfile can combine; None is zero.
    /// </summary>
    [Flags]
    public enum CompressionProfileFlags
    {
        None = 0,
        /// <summary>
        /// This profile gets generated on the fly and will NOT be saved.
        /// </summary>
        Dynamic = 1,
        /// <summary>
        /// This profile is a user defined profile. 
        /// </summary>
        UserProfile = 2,

    }
}
