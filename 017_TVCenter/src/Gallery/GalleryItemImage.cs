/*
 * Gallery entry for a lone .jpg. Its PmfPath is null, so deleting it removes only the image file.
 */
namespace TvApp.Gallery
{
    public class GalleryItemImage : GalleryItem
    {
        public GalleryItemImage(string path)
            : base(null, path)
        {
        }

        public override GalleryItemType GalleryItemType
        {
            get
            {
                return GalleryItemType.Image;
            }
        }

    }
}
