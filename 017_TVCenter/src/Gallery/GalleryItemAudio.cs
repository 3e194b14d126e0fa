/*
 * Gallery entry for an audio recording, a .pmf paired with an .mpa file. It differs from the base
 * class only in its type.
 */
namespace TvApp.Gallery
{
    public class GalleryItemAudio : GalleryItem
    {
        public GalleryItemAudio(string pmfPath, string mediaPath)
            : base(pmfPath, mediaPath)
        {
        }

        public override GalleryItemType GalleryItemType
        {
            get
            {
                return GalleryItemType.Audio;
            }
        }

    }
}
