/*
 * Ranks how well a profile fits, from Failed (0) to ExactFit (3).
 */
using WELTETIX.BaseMedia;

namespace WELTETIX.Transcode
{
    public enum ProfileFitQuality
    {
        Failed = 0,
        Fit = 1,
        GoodFit = 2,
        ExactFit = 3
    }


}
