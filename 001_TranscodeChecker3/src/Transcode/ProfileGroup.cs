/*
 * Declares a flags enum for profile groups whose only value is None.
 */
namespace WELTETIX.Transcode
{
    public enum CompressionpProfileGroupFlags
    {
        None = 0,
    }
}
