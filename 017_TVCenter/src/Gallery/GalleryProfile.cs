/*
 * Holds a display name and an id, both set by the constructor and writable afterwards.
 */
namespace TvApp.Gallery
{
    internal struct GalleryProfile
    {
        public string DisplayName;
        public string Id;

        public GalleryProfile(string displayName, string id)
        {
            this.DisplayName = displayName;
            this.Id = id;
        }
    }

}
