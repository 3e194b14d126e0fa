/*
 * Contract for a media item that raises property-change events, records which properties were
 * modified, can pause and resume its notifications, and copies values from another item. A factory
 * interface builds an item for a given MediaTypes value.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;

using WELTETIX.Misc.Util;


namespace WELTETIX.BaseMedia
{
	public interface IPMediaItem : INotifyPropertyChanged, ICustomProperties
    {
		MediaTypes MediaType {get;}

		string Name {get; set;}
		Image Thumbnail {get; set;}
		object Tag {get; set;}

		StringCollection ModifiedProperties {get;}
		bool IsModified {get;}
		void ResetModifiedProperties();
		void SuspendNotifyPropertyChanged();
		void ResumeNotifyPropertyChanged();
		void CopyFrom(IPMediaItem MediaItem);
	}

	public interface IPMediaItemFactory
	{
		IPMediaItem CreateMediaItem(MediaTypes MediaType);
	}
}
