/*
 * Maps each gallery item's type (video, audio or image) to a data template key and resolves that
 * key through the container's resource lookup.
 */
using System.Windows; 
using System.Windows.Controls; 
 
namespace TvApp.Gallery
{
public class GalleryItemTemplateSelector : DataTemplateSelector 
{ 
	public override DataTemplate SelectTemplate(object item, DependencyObject container)
	{
		// The item must be a GalleryItem; any other object makes this cast throw.
		GalleryItem galleryItem = (GalleryItem)item;
		string key = null;

		switch (((GalleryItem)item).GalleryItemType)
		{
			case GalleryItemType.Video:
				key = "LDataTemplateGalleryItemVideo";
				break;

			case GalleryItemType.Audio:
				key = "LDataTemplateGalleryItemAudio";
				break;

			case GalleryItemType.Image:
				key = "LDataTemplateGalleryItemImage";
				break;
		}

		return (DataTemplate)((FrameworkElement)container).FindResource(key);
	}
}
}
