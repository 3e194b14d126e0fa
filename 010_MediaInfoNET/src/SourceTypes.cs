/*
 * Static string constants naming the kinds of media source.
 */
namespace WELTETIX.BaseMedia
{
	public sealed class SourceTypes
	{
		public SourceTypes()
		{
		}

		public static readonly string AudioCD = "AudioCD";
		public static readonly string Capture = "Capture";
		public static readonly string Radio = "Radio";
		public static readonly string TV = "TV";
	}
}
