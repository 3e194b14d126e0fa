/*
 * Signature for a callback that receives an item and its thumbnail; CreateThumbnailCore throws
 * whenever one is passed.
 */
using System.Drawing;


namespace WELTETIX.BaseMedia
{
	public delegate void ThumbnailProviderDoneEventHandler(IPMediaItem item, System.Drawing.Image image);
}
