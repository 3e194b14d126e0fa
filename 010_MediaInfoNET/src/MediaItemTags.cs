/*
 * Moves metadata between a media item's property interfaces and its file's embedded tags. Both
 * directions first choose a tag format from the item's media type and file subtype, and return
 * silently when there is none. ReadFromFile loads the tags, converts each non-null supported tag
 * and assigns it, ignoring per-tag failures. WriteToFile fills a new MediaTag from the item's
 * properties and writes it to the storage path. Creation date, year and rating are rescaled in
 * both directions, and the date sentinel means "leave the tag unset" on writing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.BaseMedia
{
	public class MediaItemTags
	{
		#region Members

        /// <summary>
        /// Length limits for imported text; comments get a longer limit than other tags.
        /// </summary>
        private const int MaxTagLength = 255;
        private const int MaxCommentLength = 4095;

        /// <summary>
        /// Truncates to exactly maxlen characters with a trailing "...", so a 300-character album
        /// name becomes its first 252 characters plus "...", 255 in total.
        /// </summary>
        private static string Convert_ToString(object val, int maxlen)
        {
            string res = Convert.ToString(val);
            if (res.Length > maxlen)
                res = res.Substring(0, maxlen - 3) + "...";
            return res;
        }

		/// <summary>
		/// Reads the file's tags into the item. Only tags that the chosen format lists in
		/// SupportedTags and that hold a non-null value are applied.
		/// </summary>
		public static void ReadFromFile(IPMediaItem Item, MediaTag.Flags Flags)
		{
			if(Item == null)
				throw new ArgumentNullException("Item");

			// Each cast is null when the item lacks that interface. Assignments through the
			// interfaces happen inside the per-tag try below, so such a failure skips only that
			// tag.
			IPPropertiesStorage PropsStorage = Item as IPPropertiesStorage;
			IPPropertiesTags PropsTags = Item as IPPropertiesTags;
			IPPropertiesImage PropsImage = Item as IPPropertiesImage;
			IPPropertiesAudio PropsAudio = Item as IPPropertiesAudio;

			// -1 marks an item with no tag format, and the method returns without reading
			// anything.
			MediaTag.Types mtype = __GetMediaTagType(Item);
			if(mtype == (MediaTag.Types)(-1))
				return;

			MediaTag mtag = MediaTag.CreateInstance(mtype);
			mtag.ReadFromFile(PropsStorage.StoragePath, Flags);

			foreach(MediaTag.Tags tagid in mtag.SupportedTags)
			{
				object val = mtag.GetTag(tagid);
				if(val != null)
				{
					// A conversion or setter that throws abandons only the current tag; the
					// remaining tags are still applied.
					try
					{
						switch(tagid)
						{
							case MediaTag.Tags.Album:
                                PropsTags.Album = Convert_ToString(val, MaxTagLength);
								break;

                            case MediaTag.Tags.AlbumArtist:
                                PropsTags.AlbumArtist = Convert_ToString(val, MaxTagLength);
                                break;

							case MediaTag.Tags.Artist:
                                PropsTags.Artist = Convert_ToString(val, MaxTagLength);
								break;

                            case MediaTag.Tags.BeatsPerMinute:
                                PropsAudio.aBeatsPerMinute = Convert.ToInt32(val);
                                break;

                            case MediaTag.Tags.Composer:
                                PropsTags.Composer = Convert_ToString(val, MaxTagLength);
								break;

							case MediaTag.Tags.Comment:
                                PropsTags.Comment = Convert_ToString(val, MaxCommentLength);
								break;

							case MediaTag.Tags.ContainerIndex:
                                PropsTags.ContainerIndex = Convert.ToInt32(val);
								break;

							case MediaTag.Tags.ContainerCount:
                                PropsTags.ContainerCount = Convert.ToInt32(val);
								break;

							case MediaTag.Tags.CreationDate:
								{
									DateTime dt = Convert.ToDateTime(val);
                                    // Dates at or before the sentinel are stored as the sentinel,
                                    // so they display as unknown.
                                    PropsTags.CreationDate = (dt > DateConstants.UnknownDate) ? dt : DateConstants.UnknownDate;
								}
								break;

							case MediaTag.Tags.CreationYear:
								{
									int y = Convert.ToInt32(val);
                                    // A year above 1753 becomes January 1 of that year.
                                    // CreationDate and CreationYear both write CreationDate, so
                                    // whichever comes later in SupportedTags wins.
                                    PropsTags.CreationDate = (y > DateConstants.UnknownDate.Year) ? new DateTime(y, 1, 1) : DateConstants.UnknownDate;
								}
								break;

							case MediaTag.Tags.Genre:
                                PropsTags.Genre = Convert_ToString(val, MaxTagLength);
								break;

							case MediaTag.Tags.Grouping:
                                PropsTags.Grouping = Convert_ToString(val, MaxTagLength);
								break;

							case MediaTag.Tags.Hash:
                                PropsStorage.Hash = Convert_ToString(val, MaxTagLength);
								break;

							case MediaTag.Tags.MediaRating:
                                // Rescales the file rating to MediaRatings steps with rounding: (v
                                // + 25) / 51 maps 0–25 to 0, 26–76 to 1, and 255 to 5. Writing
                                // multiplies by 51, so 3 is stored as 153 and reads back as 3.
                                PropsTags.MediaRating = (MediaRatings)((Convert.ToInt32(val) + 25) / 51);
								break;

                            case MediaTag.Tags.PictureRotation:
                                PropsImage.iRotation = Convert.ToDouble(val);
                                break;

							case MediaTag.Tags.SubContainerIndex:
                                PropsTags.SubContainerIndex = Convert.ToInt32(val);
								break;

							case MediaTag.Tags.SubContainerCount:
                                PropsTags.SubContainerCount = Convert.ToInt32(val);
								break;

							case MediaTag.Tags.Title:
								{
                                    string sval = Convert_ToString(val, MaxTagLength);
									// An empty title does not overwrite a title the item already
									// has.
									if(sval.Length > 0)
                                        PropsTags.Title = Convert_ToString(val, MaxTagLength);
								}
								break;

                            case MediaTag.Tags.ThumbnailImage:
                                {
                                    Bitmap bmp = val as Bitmap;
                                    // Only audio items export embedded art, as a JPEG named
                                    // MediaDetect.AlbumArtFilename in the file's folder. An
                                    // existing file there is never overwritten.
                                    if ((bmp != null) && (Item.MediaType == MediaTypes.Audio))
                                    {
                                        string MetadataDirectory = Path.GetDirectoryName(PropsStorage.StoragePath);
                                        string AlbumArtFilename = Path.Combine(MetadataDirectory, MediaDetect.AlbumArtFilename);
                                        if (!File.Exists(AlbumArtFilename))
                                            bmp.Save(AlbumArtFilename, ImageFormat.Jpeg);
                                    }
                                }
                                break;
						}
					}
					catch(Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Collects the item's values into a newly created tag object and writes them to the
		/// storage path with the given flags. There is no per-tag try here, so any getter or SetTag
		/// that throws stops the whole write.
		/// </summary>
		public static void WriteToFile(IPMediaItem Item, MediaTag.Flags Flags)
		{
			if(Item == null)
				throw new ArgumentNullException("Item");

			IPPropertiesStorage PropsStorage = Item as IPPropertiesStorage;
			IPPropertiesTags PropsTags = Item as IPPropertiesTags;
			IPPropertiesImage PropsImage = Item as IPPropertiesImage;
			IPPropertiesAudio PropsAudio = Item as IPPropertiesAudio;

			MediaTag.Types mtype = __GetMediaTagType(Item);
			if(mtype == (MediaTag.Types)(-1))
				return;

			MediaTag mtag = MediaTag.CreateInstance(mtype);

			object val;

			foreach(MediaTag.Tags tagid in mtag.SupportedTags)
			{
				// Reset on each pass so that tags with no mapping or an unknown date stay unset
				// instead of reusing the previous tag's value.
				val = null;

				switch(tagid)
				{
					case MediaTag.Tags.Album:
						val = PropsTags.Album;
						break;

                    case MediaTag.Tags.AlbumArtist:
                        val = PropsTags.AlbumArtist;
                        break;

                    case MediaTag.Tags.Artist:
						val = PropsTags.Artist;
						break;

                    case MediaTag.Tags.BeatsPerMinute:
                        val = PropsAudio.aBeatsPerMinute;
                        break;

                    case MediaTag.Tags.Composer:
						val = PropsTags.Composer;
						break;

					case MediaTag.Tags.Comment:
						val = PropsTags.Comment;
						break;

					case MediaTag.Tags.ContainerIndex:
						val = PropsTags.ContainerIndex;
						break;

					case MediaTag.Tags.ContainerCount:
						val = PropsTags.ContainerCount;
						break;

					case MediaTag.Tags.CreationDate:
						// An unknown (sentinel or earlier) date leaves the tag unset rather than
						// writing 1753.
						if(PropsTags.CreationDate > DateConstants.UnknownDate)
							val = PropsTags.CreationDate;
						break;

					case MediaTag.Tags.CreationYear:
						if(PropsTags.CreationDate.Year > DateConstants.UnknownDate.Year)
							val = PropsTags.CreationDate.Year;
						break;

					case MediaTag.Tags.Genre:
						val = PropsTags.Genre;
						break;

					case MediaTag.Tags.Grouping:
						val = PropsTags.Grouping;
						break;

					case MediaTag.Tags.Hash:
						val = PropsStorage.Hash;
						break;

					case MediaTag.Tags.MediaRating:
						// Reverse of the read scaling: rating steps 0–5 become 0–255 in steps of
						// 51.
						val = ((int)PropsTags.MediaRating) * 51;
						break;

                    case MediaTag.Tags.PictureRotation:
                        val = PropsImage.iRotation;
                        break;

                    case MediaTag.Tags.SubContainerIndex:
						val = PropsTags.SubContainerIndex;
						break;

					case MediaTag.Tags.SubContainerCount:
						val = PropsTags.SubContainerCount;
						break;

					case MediaTag.Tags.Title:
						val = PropsTags.Title;
						break;
				}

				// Boxed numbers are never null, so numeric tags are written even when they are
				// zero.
				if(val != null)
					mtag.SetTag(tagid, val);
			}

			mtag.WriteToFile(PropsStorage.StoragePath, Flags);
		}

		/// <summary>
		/// Chooses the tag format. Audio maps by file subtype to the five formats listed, video
		/// only for ASF, and images only when iCompressionType is 4. Everything else returns -1.
		/// </summary>
		private static MediaTag.Types __GetMediaTagType(IPMediaItem Item)
		{
			IPPropertiesStorage ps = Item as IPPropertiesStorage;
			IPPropertiesImage pi = Item as IPPropertiesImage;

			if(Item.MediaType == MediaTypes.Audio)
			{
				if((ps.FileSubtype == MediaSubType.MPEG1Audio) || (ps.FileSubtype == MediaSubType.MPEG1AudioPayload))
					return MediaTag.Types.Mp3;
				if(ps.FileSubtype == MediaSubType.Asf)
					return MediaTag.Types.MediaServer;
				if(ps.FileSubtype == MediaSubType.MPEG4_Audio)
					return MediaTag.Types.Mp4;
				if(ps.FileSubtype == MediaSubType.OGG_Vorbis)
					return MediaTag.Types.OggVorbis;
				if(ps.FileSubtype == MediaSubType.FLAC)
					return MediaTag.Types.Flac;
			}
			else if(Item.MediaType == MediaTypes.Video)
			{
				if(ps.FileSubtype == MediaSubType.Asf)
					return MediaTag.Types.MediaServer;
			} 
            else if (Item.MediaType == MediaTypes.Image)
            {
                if (pi.iCompressionType == 4)
                    return MediaTag.Types.Exif;
            }

			return (MediaTag.Types)(-1);
		}

		#endregion
	}
}
