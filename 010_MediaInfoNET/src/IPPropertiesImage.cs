/*
 * Image properties; ThumbnailProvider reads iRotation and rotates the thumbnail for 90, 180 or
 * 270.
 */
namespace WELTETIX.BaseMedia
{
	public interface IPPropertiesImage
	{
		double iAspectRatio {get; set;}
		int iBitsPerPixel {get; set;}
		int iCompressionType {get; set;}
		int iCompressionSubtype {get; set;}
		DisplayModes iDisplayMode {get; set;}
		int iHeight {get; set;}
		double iRotation {get; set;}
		int iWidth {get; set;}
	}
}
