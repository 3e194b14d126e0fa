/*
 * Reads a media file's format through a COM media importer and turns it into a populated media
 * item, and also provides helpers that filter, classify and name media files.
 * CreateMediaItemFromFile and UpdateMediaItemFromFile both run MediaItemFromFileCore. That method
 * asks the importer for the file's media type, duration, stream selector and DRM parameters. It
 * then picks the first audio and first video stream, chooses image, video or audio, obtains or
 * reuses an item, and fills in storage, tags and format fields through the __Prepare helpers. Any
 * failure is raised as a MediaDetectException carrying a MediaDetectResult. The remaining static
 * members are stateless checks over file names, extension patterns and the stored properties of an
 * item.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using WELTETIX.Misc.IO;
using WELTETIX.Misc.DirectShow;
using WELTETIX.Misc.DirectShow.TBone;

namespace WELTETIX.BaseMedia
{

	public class MediaDetect
	{

		/// <summary>
		/// Frame widths and heights that the disc-format checks below accept; each check compares
		/// width and height exactly, so no other resolution passes.
		/// </summary>
		public const int c_VideoSizeX_VCD		= 352;
		public const int c_VideoSizeX_VCD2		= 360;
		public const int c_VideoSizeY_VCD_PAL	= 288;
		public const int c_VideoSizeY_VCD_NTSC	= 240;

		public const int c_VideoSizeX_SVCD		= 480;
		public const int c_VideoSizeY_SVCD_PAL	= 576;
		public const int c_VideoSizeY_SVCD_NTSC	= 480;

		public const int c_VideoSizeX_DVD		= 720;
		public const int c_VideoSizeX_DVDLP		= 352;
		public const int c_VideoSizeY_DVD_PAL	= 576;
		public const int c_VideoSizeY_DVD_NTSC	= 480;

		/// <summary>
		/// Nominal video bit rates per disc format; the checks never compare against these directly
		/// but against MaxBitrate of them, which is 1.5 times the value.
		/// </summary>
		public const int c_MaxBitrate_VCD		= 1150000;
		public const int c_MaxBitrate_SVCD		= 2500000;
		public const int c_MaxBitrate_DVD		= 9800000;


		//*****************************************************************
		//	CreateMediaItemFromFile
		//*****************************************************************
		public static IPMediaItem CreateMediaItemFromFile(string filename, IPMediaItemFactory factory = null)
		{
			// The importer is a COM object created per call and released in the finally block, so
			// no importer state survives between calls.
			IMediaImporter detector = new MediaImporter()as IMediaImporter;
			try
			{
				return MediaItemFromFileCore(detector, filename, factory, null);
			}
			finally
			{
				// ReleaseComObject returns the remaining reference count, so looping until it
				// reaches zero drops every reference the runtime wrapper holds, even when an
				// exception escaped from the detection.
				while(Marshal.IsComObject(detector) && Marshal.ReleaseComObject(detector) > 0){}
			}
		}

		/// <summary>
		/// Re-detects the file behind an existing item and writes the results into that same item;
		/// the path comes from the item's StoragePath, and detection throws InvalidMediaType if the
		/// file now detects as a different media type than the item has.
		/// </summary>
		public static void UpdateMediaItemFromFile(IPMediaItem item)
		{
			if(item == null)
			{
				throw new ArgumentNullException("item");
			}

			IMediaImporter detector = new MediaImporter()as IMediaImporter;
			try
			{
				// Passing a null factory is harmless here, because a non-null UpdateItem makes
				// __CreateMediaItem return it without creating anything.
				MediaItemFromFileCore(detector, (item as IPPropertiesStorage).StoragePath, null, item);
			}
			finally
			{
				while(Marshal.IsComObject(detector) && Marshal.ReleaseComObject(detector) > 0){}
			}
		}

		//***********************************************************************
		//	DefaultExtensions - Subset of media types we may apply some ie 
		//		conversions too.
		//***********************************************************************
		public static string DefaultExtensions
		{
			// Joining the three pattern strings with '|' yields one alternation regex; ".dvr-ms"
			// appears in both the audio and video lists, so it occurs twice in the result.
			get	{ return DefaultExtensionsAudio + "|" + DefaultExtensionsVideo + "|" + DefaultExtensionsImage; }
		}

		public static string DefaultExtensionsAudio
		{
			// Each alternative has the form (\.ext)$; GetFileDialogFilter slices on exactly that
			// shape, so new entries must keep it.
			get { return @"(\.m4a)$|(\.mp3)$|(\.mpa)$|(\.wav)$|(\.wma)$|(\.ogg)$|(\.flac)$|(\.dvr-ms)$"; }
		}

		public static string DefaultExtensionsVideo
		{
			get { return @"(\.mpg)$|(\.mpeg)$|(\.m2v)$|(\.m2p)$|(\.vob)$|(\.dat)$|(\.avi)$|(\.divx)$|(\.wmv)$|(\.mp4)$|(\.dvr-ms)$|(\.3gp)$|(\.mod)$"; }
		}

		public static string DefaultExtensionsImage
		{
			get { return @"(\.bmp)$|(\.gif)$|(\.jpg)$|(\.png)$"; }
		}

		public static string ExtensionsDvd
		{
			get { return @"(\.bup)$|(\.ifo)$|(\.vob)$"; }
		}

		/// <summary>
		/// Maps a media type to its extension regex; any value other than Audio, Video, Image or
		/// All gets an empty string.
		/// </summary>
		public static string GetDefaultExtensions(MediaTypes type)
		{
			switch(type)
			{
			case MediaTypes.Audio: return MediaDetect.DefaultExtensionsAudio;
			case MediaTypes.Video: return MediaDetect.DefaultExtensionsVideo;
			case MediaTypes.Image: return MediaDetect.DefaultExtensionsImage;
			case MediaTypes.All:	return MediaDetect.DefaultExtensions;
			}
			return string.Empty;
		}

		//***********************************************************************
		//	GuessMediaType
		//***********************************************************************
		public static MediaTypes GuessMediaType(string filename)
		{
			// ToLower makes the later substring search case-insensitive, since the pattern strings
			// are all lower case.
			string ext = Path.GetExtension(filename).ToLower();
			if(ext.Length == 0)
			{
				return MediaTypes.Unknown;
			}
			// This is a plain substring search in the regex text, not a regex match, and the lists
			// are tried in order audio, video, image. A ".dvr-ms" file is therefore reported as
			// Audio, even though it is also in the video list.
			if(DefaultExtensionsAudio.IndexOf(ext) >= 0)
			{
				return MediaTypes.Audio;
			}
			else if(DefaultExtensionsVideo.IndexOf(ext) >= 0)
			{
				return MediaTypes.Video;
			}
			else if(DefaultExtensionsImage.IndexOf(ext) >= 0)
			{
				return MediaTypes.Image;
			}
			return MediaTypes.Unknown;
		}

		//***********************************************************************
		//*	GetFileDialogFilter - Converts "(\.extsn)$|.." into "name|*.extsn;.." 
		//***********************************************************************
		public static string GetFileDialogFilter(string name, string extensionsRE)
		{
			// Expects extensionsRE to be a '|'-joined list of (\.ext)$ entries, such as any of the
			// DefaultExtensions properties.
			string[] list = extensionsRE.Split('|');
			string ext = string.Empty;
			foreach(string x in list)
			{
				// Substring(3, Length-5) strips the leading "(\." and the trailing ")$"; for
				// "(\.mp3)$" (length 8) it is Substring(3, 3), which is "mp3", so the entry
				// becomes "*.mp3;".
				ext += string.Format("*.{0};", x.Substring(3, x.Length-5));
			}
			// The trailing ';' is trimmed, so the audio list yields
			// "name|*.m4a;*.mp3;...;*.dvr-ms".
			return string.Format("{0}|{1}", name, ext.TrimEnd(';'));
		}


		//---------------------------------------------------------------------------
		//	Album Art Handling
		//---------------------------------------------------------------------------
		public static string AlbumArtFilename
		{
			get { return @"AlbumArt.jpg"; }
		}

		public static string AlbumArtFilenamePattern
		{
			// Unanchored regex used by IsValidFile to skip generated album art; it matches
			// anywhere in the full path it is given.
			get { return @"AlbumArt.*\.jpg"; }
		}

		public static string AlbumArtFilenameWMP
		{
			get { return @"Folder.jpg"; }
		}

		/// <summary>
		/// Builds a per-video album art name. For "clip.avi" the dot becomes '_', giving
		/// "AlbumArt_clip_avi.jpg", and any character in FileHelper.InvalidFilenameChars is also
		/// replaced by '_'. The result matches AlbumArtFilenamePattern, so IsValidFile later skips
		/// it.
		/// </summary>
		public static string AlbumArtFilenameVideo(string filename)
		{
			string name = string.Format("AlbumArt_{0}.jpg", Path.GetFileName(filename).Replace('.', '_'));
			foreach(char c in FileHelper.InvalidFilenameChars)
			{
				name = name.Replace(c, '_');
			}
			return name;
		}

		
		//***********************************************************************
		//	IsValidPath
		//***********************************************************************
		public static bool IsValidPath(string pathname, string excludes)
		{
			try
			{
				// Only the System attribute disqualifies a directory here, unlike files, where
				// Hidden also does.
				FileAttributes attributes = FileAttributes.System;	// restricted directories to skip

				DirectoryInfo info = new DirectoryInfo(pathname);
				// Root directories have no Parent, so they are accepted even when they carry the
				// System attribute; a missing directory is rejected.
				if(info.Exists == false || (info.Parent != null && (info.Attributes & attributes) != 0))
				{
					return false;
				}

				// excludes is a caller-supplied regex matched case-insensitively against the whole
				// path; null means nothing is excluded.
				if(excludes != null && Regex.IsMatch(pathname, excludes, RegexOptions.IgnoreCase))
				{
					return false;
				}
				
				return true;
			}
			catch
			{
				// Any exception, such as a malformed excludes pattern or an access error while
				// reading attributes, is reported as an invalid path rather than thrown.
				return false;
			}
		}

		//***********************************************************************
		//	IsValidFile
		//***********************************************************************
		public static bool IsValidFile(string filename, string filter, bool quick)
		{
			try
			{
				//---------------------------------------------------------------
				//	Exclude any album art that was created while merging
				//---------------------------------------------------------------
				if(Regex.IsMatch(filename, AlbumArtFilenamePattern, RegexOptions.IgnoreCase))
				{
					return false;
				}

				// Compares only the file name, ignoring case, against the name used for folder
				// art.
				if(string.Compare(Path.GetFileName(filename), AlbumArtFilenameWMP, true) == 0)
				{
					return false;
				}

				if(!quick)
				{
					FileAttributes fileAttributes = FileAttributes.Hidden | FileAttributes.System;

					FileInfo info =new FileInfo(filename);
					// Non-quick mode rejects missing files and any file that is Hidden or System.
					if(info.Exists == false || (info.Attributes & fileAttributes) != 0)
					{
						return false;
					}
				}

				// filter is an extension regex such as DefaultExtensions; null accepts every
				// extension.
				if(filter != null && !Regex.IsMatch(filename, filter, RegexOptions.IgnoreCase))
				{
					return false;
				}

				if(IsWELTETIXTimeshiftFile(filename))
				{
					return false;
				}

				return true;
			}
			catch
			{
				// Exceptions, for instance from an invalid filter regex or an inaccessible file,
				// make the file count as invalid.
				return false;
			}
		}

		//***********************************************************************
		//	IsWELTETIXTimeshiftFile - File pattern excluded by WELTETIX Player
		//***********************************************************************
		public static bool IsWELTETIXTimeshiftFile(string filename)
		{
			// Matches the base name anywhere, ignoring case; for example "TS1-2-3_4-5-6h" matches,
			// and so does any name containing it, so such files are filtered out by IsValidFile.
			string pattern = @"TS[0-9]+-[0-9]+-[0-9]+_[0-9]+-[0-9]+-[0-9]+h";
			string name = Path.GetFileNameWithoutExtension(filename);
			return Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase);
		}

		//***********************************************************************
		//	Format Check Routines
		//***********************************************************************
		public static bool IsAudio(IPMediaItem item)
		{
			return item != null && item.MediaType == MediaTypes.Audio;
		}

		public static bool IsVideo(IPMediaItem item)
		{
			return item != null && item.MediaType == MediaTypes.Video;
		}

		public static bool IsImage(IPMediaItem item)
		{
			return item != null && item.MediaType == MediaTypes.Image;
		}

		/// <summary>
		/// True for audio items whose stream subtype is MP3, or for MPEG-1 audio payloads whose
		/// wave format is MPEG and whose layer field, set by __PrepareAudioFormat from fwHeadLayer,
		/// equals the layer-3 value.
		/// </summary>
		public static bool IsMP3(IPMediaItem item)
		{
			if(item == null)
			{
				return false;
			}
			
			// Audio file
			if(!IsAudio(item))
			{
				return false;
			}
		
			IPPropertiesAudio iaudio = item as IPPropertiesAudio;
		
			// MP3 file
			if(iaudio.aStreamSubtype == MediaSubType.MP3)
			{
				return true;
			}

			// MPEG-1 Layer 3 Audio Elementary Stream
			if(iaudio.aStreamSubtype != MediaSubType.MPEG1AudioPayload)
			{
				return false;
			}
					
			// Wave Header Format
			if(iaudio.aCompressionType != (int)WAVE_FORMAT.WAVE_FORMAT_MPEG)
			{
				return false;
			}
			
			// Wave Header Subtype
			if(iaudio.aCompressionSubtype != 0x0004)	// ACM_MPEG_LAYER3
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Accepts audio that is either MP3 by IsMP3 or carries the PCM format tag; every other
		/// audio encoding is rejected.
		/// </summary>
		public static bool IsACD(IPMediaItem item)
		{
			if(item == null)
			{
				return false;
			}

			// Audio file
			if(!IsAudio(item))
			{
				return false;
			}

			if(IsMP3(item))
			{
				return true;
			}

			IPPropertiesAudio iaudio = item as IPPropertiesAudio;

			// PCM Audio
			if(iaudio.aCompressionType != FormatTag.PCM)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// All checks must pass: width 352 or 360, height 288 or 240, an MPEG-1 video payload, a
		/// bit rate of at most 1,725,000 (1.5 × 1,150,000), and audio at 44100 Hz.
		/// </summary>
		public static bool IsVCD(IPMediaItem item)
		{
			if(item == null)
			{
				return false;
			}

			// Video file
			if(!IsVideo(item))
			{
				return false;
			}

			IPPropertiesAudio iaudio = item as IPPropertiesAudio;
			IPPropertiesVideo ivideo = item as IPPropertiesVideo;

			// Video Resolution
			if(ivideo.vWidth != c_VideoSizeX_VCD && ivideo.vWidth != c_VideoSizeX_VCD2)
			{
				return false;
			}
			if(ivideo.vHeight != c_VideoSizeY_VCD_PAL && ivideo.vHeight != c_VideoSizeY_VCD_NTSC)
			{
				return false;
			}

			// Video Payload 
			if(ivideo.vStreamSubtype != MediaSubType.MPEG1Payload)
			{
				return false;
			}

			// Video Data Rate
			if(ivideo.vBitRate > MaxBitrate(c_MaxBitrate_VCD))
			{
				return false;
			}

			// Audio Sample Rate
			if(iaudio.aSampleRate != 44100)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same structure as IsVCD but requires width 480, height 576 or 480, MPEG-2 video, and at
		/// most 3,750,000 bits per second (1.5 × 2,500,000).
		/// </summary>
		public static bool IsSVCD(IPMediaItem item)
		{
			if(item == null)
			{
				return false;
			}

			// Video file
			if(!IsVideo(item))
			{
				return false;
			}

			IPPropertiesAudio iaudio = item as IPPropertiesAudio;
			IPPropertiesVideo ivideo = item as IPPropertiesVideo;

			// Video Resolution
			if(ivideo.vWidth != c_VideoSizeX_SVCD)
			{
				return false;
			}
			if(ivideo.vHeight != c_VideoSizeY_SVCD_PAL && ivideo.vHeight != c_VideoSizeY_SVCD_NTSC)
			{
				return false;
			}

			// Video Payload 
			if(ivideo.vStreamSubtype != MediaSubType.MPEG2_VIDEO)
			{
				return false;
			}

			// Video Data Rate
			if(ivideo.vBitRate > MaxBitrate(c_MaxBitrate_SVCD))
			{
				return false;
			}

			// Audio Sample Rate
			if(iaudio.aSampleRate != 44100)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Requires width 720, height 576 or 480, MPEG-2 video, at most 14,700,000 bits per second
		/// (1.5 × 9,800,000), and MPEG-1, LPCM or AC-3 audio; unlike the CD checks, the sample rate
		/// is not tested.
		/// </summary>
		public static bool IsDVD(IPMediaItem item)
		{
			if(item == null)
			{
				return false;
			}

			// Video file
			if(!IsVideo(item))
			{
				return false;
			}

			IPPropertiesAudio iaudio = item as IPPropertiesAudio;
			IPPropertiesVideo ivideo = item as IPPropertiesVideo;

			// Video Resolution
			if(ivideo.vWidth != c_VideoSizeX_DVD)
			{
				return false;
			}
			if(ivideo.vHeight != c_VideoSizeY_DVD_PAL && ivideo.vHeight != c_VideoSizeY_DVD_NTSC)
			{
				return false;
			}

			// Video Payload 
			if(ivideo.vStreamSubtype != MediaSubType.MPEG2_VIDEO)
			{
				return false;
			}

			// Video Data Rate
			if(ivideo.vBitRate > MaxBitrate(c_MaxBitrate_DVD))
			{
				return false;
			}

			// Audio Format
			if(iaudio.aStreamSubtype != MediaSubType.MPEG1AudioPayload &&
			   iaudio.aStreamSubtype != MediaSubType.DVD_LPCM_AUDIO &&
			   iaudio.aStreamSubtype != MediaSubType.DOLBY_AC3)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Identical to IsDVD except that the width must be 352.
		/// </summary>
		public static bool IsDVDLP(IPMediaItem item)
		{
			if(item == null)
			{
				return false;
			}

			// Video file
			if(!IsVideo(item))
			{
				return false;
			}

			IPPropertiesAudio iaudio = item as IPPropertiesAudio;
			IPPropertiesVideo ivideo = item as IPPropertiesVideo;

			// Video Resolution
			if(ivideo.vWidth != c_VideoSizeX_DVDLP)
			{
				return false;
			}
			if(ivideo.vHeight != c_VideoSizeY_DVD_PAL && ivideo.vHeight != c_VideoSizeY_DVD_NTSC)
			{
				return false;
			}

			// Video Payload 
			if(ivideo.vStreamSubtype != MediaSubType.MPEG2_VIDEO)
			{
				return false;
			}

			// Video Data Rate
			if(ivideo.vBitRate > MaxBitrate(c_MaxBitrate_DVD))
			{
				return false;
			}

			// Audio Format
			if(iaudio.aStreamSubtype != MediaSubType.MPEG1AudioPayload &&
				iaudio.aStreamSubtype != MediaSubType.DVD_LPCM_AUDIO &&
				iaudio.aStreamSubtype != MediaSubType.DOLBY_AC3)
			{
				return false;
			}

			return true;
		}

		public static bool IsDivX(IPMediaItem item)
		{
			if(item == null)
			{
				return false;
			}

			// Video file
			if(!IsVideo(item))
			{
				return false;
			}

			IPPropertiesVideo ivideo = item as IPPropertiesVideo;
			// GetFCC turns the stored compression value into a four-character string, which is
			// then compared with a fixed list of codes treated as DivX-compatible.
			string videotype = DirectShowHelper.GetFCC(ivideo.vCompressionType);

			// Video Data Type
			if(videotype != "DIVX" && videotype != "34PM" && videotype != "24PM" &&
				videotype != "3VID" && videotype != "4VID" && 
				videotype != "XVID" && videotype != "04XD" && videotype != "05XD")
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns 150% of the nominal rate using integer arithmetic, for example 1,150,000 * 3 / 2
		/// = 1,725,000; the largest constant gives 29,400,000 before division, well within int
		/// range.
		/// </summary>
		public static int MaxBitrate(int bitrate)
		{
			return (bitrate * 3) / 2;
		}

	
		//***********************************************************************
		//	DrmCheck  (WindowsMedia DRM check)
		//***********************************************************************
		private static PermFlags __DrmCheck(IParameters drmParams, ref StorageFlags storageFlags)
		{
			try
			{
				return (PermFlags)drmParams.GetParameter(0);
			}
			catch(COMException e)
			{
				// DRM check failed .. try to fetch an appropriate storageFlags and failResult
				switch((uint)e.ErrorCode)
				{
				case 0xC00D2759:	// licence not acquired
					storageFlags = StorageFlags.Encrypted | StorageFlags.WMDRM_LicenceNotAquired;
					return PermFlags.PermMask_NoDRM;
				case 0xC00D27DA:	// insufficient security level
					storageFlags = StorageFlags.Encrypted | StorageFlags.WMDRM_SecurityLevelLow;
					return PermFlags.PermMask_NoDRM;
				default:
					// pass the current storageFlags and failResult to the caller 
					break;
				}
				// Any other COM error aborts detection, with its HRESULT translated by
				// __GetMappedResult.
				throw new MediaDetectException(__GetMappedResult((uint)e.ErrorCode));
			}
		}


		//***********************************************************************
		//	__GetElementaryStreams . If multimedia stream then extract streams
		//***********************************************************************
		private static int __GetElementaryStreams(IAMStreamSelect streams, ref AMMediaType aStream, ref AMMediaType vStream)
		{
			int numElements = 0;
			uint streamCount = 0;
			streams.Count(ref streamCount);
			for(int i = 0; i < (long)streamCount; i++)
			{
				int	pdwFlags = 0, plcid = 0, pdwGroup = 0;
				string ppszName = null;
				object ppObject = null, ppUnk = null;
				AMMediaType mediaType = null;
				streams.Info(i, ref mediaType, ref pdwFlags, ref plcid, ref pdwGroup, ref ppszName, ref ppObject, ref ppUnk); 			
				// The null checks make earlier streams win, and they rely on the caller passing
				// both references in as null.
				if(aStream == null && mediaType.majortype == MediaType.Audio)
				{
					aStream = mediaType;
					numElements++;
				}
				else if(vStream == null && mediaType.majortype == MediaType.Video)
				{
					vStream = mediaType;
					numElements++;
				}
			}
			return numElements;
		}


		//***********************************************************************
		//	__CreateMediaItem
		//***********************************************************************
		private static IPMediaItem __CreateMediaItem(MediaTypes TypeToCreate, IPMediaItem UpdateItem, IPMediaItemFactory ItemFactory)
		{
			if(UpdateItem != null)
			{
				if(UpdateItem.MediaType != TypeToCreate)
				{
					throw new MediaDetectException(MediaDetectResult.InvalidMediaType);
				}
				return UpdateItem;
			}
			else
			{
				IPMediaItem item = ItemFactory == null ? MediaItemFactory.CreateMediaItem(TypeToCreate) : ItemFactory.CreateMediaItem(TypeToCreate);
				if(item == null)
				{
					throw new MediaDetectException(MediaDetectResult.UnknownFileType);
				}
				return item;
			}
		}


		//***********************************************************************
		//	MediaItemFromFileCore
		//***********************************************************************
		private static IPMediaItem MediaItemFromFileCore(IMediaImporter Detector, string FilePath, IPMediaItemFactory ItemFactory, IPMediaItem UpdateItem)
		{
			// ---------------------------------------------------------------------------
			//	Interrogate the media importer for media file info
			// ---------------------------------------------------------------------------
			
			AMMediaType type = new AMMediaType();
			long getDuration = 0;
			IAMStreamSelect getStreams = null;
			IParameters drmParams = null;
			// GetMediaInfo fills type with the file's overall media type and returns the duration,
			// a stream selector and, for DRM-capable content, a parameter object through the ref
			// arguments.
			Detector.GetMediaInfo(FilePath, type, ref getDuration, ref getStreams, ref drmParams);

			//---------------------------------------------------------------
			//	Check for DRM
			//---------------------------------------------------------------
			StorageFlags storageFlags = StorageFlags.Clear;
			// -1 marks "no DRM parameters"; any other value later stamps the item as WM_DRM
			// encrypted.
			int drmFlags = (drmParams != null) ? (int)__DrmCheck(drmParams, ref storageFlags) : -1;

			//---------------------------------------------------------------
			//	Sort out streams from majior type
			//---------------------------------------------------------------
			AMMediaType mediaTypeA = null;
			AMMediaType mediaTypeV = null;
			AMMediaType mediaTypeI = null;

			int streamCount = 0;
			// Without a stream selector the whole file type is treated as an image candidate. A
			// non-image file reaching this branch fails later in __PrepareImageItem with
			// UnsupportedVideoFormat.
			if(getStreams == null || type.majortype == MediaType.Image)
			{
				mediaTypeI = type;
				streamCount = 1;
			}
			else // (getStreams != null)
			{
				streamCount = __GetElementaryStreams(getStreams, ref mediaTypeA, ref mediaTypeV);
			}

			//---------------------------------------------------------------
			//	Determine Type
			//---------------------------------------------------------------
			MediaTypes mediaType = mediaTypeI != null ? MediaTypes.Image : (mediaTypeV != null ? MediaTypes.Video : (mediaTypeA != null ? MediaTypes.Audio : MediaTypes.Unknown));
			if(mediaType == MediaTypes.Unknown)
			{
				throw new MediaDetectException(MediaDetectResult.UnknownFileType);
			}

			//---------------------------------------------------------------
			//	Get The Media Item
			//---------------------------------------------------------------
			IPMediaItem item = __CreateMediaItem(mediaType, UpdateItem, ItemFactory);

			//---------------------------------------------------------------
			//	Populate data
			//---------------------------------------------------------------
			IPPropertiesStorage iStorage = item as IPPropertiesStorage;
			// Storage fields, including FileSubtype below, must be set before the __Prepare calls,
			// because those read StoragePath and FileSubtype to derive the album name and to apply
			// the AVI, PCM and FLAC format rules.
			iStorage.StorageType = StorageTypes.File;
			iStorage.StoragePath = Path.GetFullPath(FilePath);
			iStorage.StorageFlags = storageFlags;

			if(drmFlags != -1)
			{
				iStorage.StorageSubtype = StorageSubtypes.WM_DRM;
				iStorage.StorageFlags |= StorageFlags.Encrypted;
			}

			IPPropertiesTags iTags = item as IPPropertiesTags;
			// Default title from the file name: "__" is replaced before "_" so that
			// "my__song_name" becomes "my song name", not "my  song name".
			iTags.Title = Path.GetFileNameWithoutExtension(FilePath).Replace("__", " ").Replace("_", " ");
			// For video items __PrepareVideoItem overwrites Album and Genre, so this folder-based
			// album stays only for audio and images.
			iTags.Album = FileHelper.GetFolderName(FilePath);
			iTags.Artist = string.Empty; 
			iTags.Genre = string.Empty;

			FileInfo info = new FileInfo(FilePath);
			// FileInfo.Length throws if the file has vanished since detection, which aborts the
			// whole import.
			iStorage.FileSize = info.Length;
			iStorage.FileType = type.majortype;
			iStorage.FileSubtype = type.subtype;

			//---------------------------------------------------------------
			//	Update type specific media properties
			//---------------------------------------------------------------
			if(mediaType == MediaTypes.Video)
			{
				IPPropertiesVideo iVideo = item as IPPropertiesVideo;
				iVideo.vDuration = getDuration;	
				iVideo.vStreamCount = streamCount;
				// The stream count stored is the number of selected elementary streams (at most
				// 2), not the file's full stream count.
				iVideo.vStreamIndex = 0;
				__PrepareVideoItem(item, mediaTypeA, mediaTypeV);
			}
			else if(mediaType == MediaTypes.Audio)
			{
				IPPropertiesAudio iAudio = item as IPPropertiesAudio;
				iAudio.aDuration = getDuration;
				iAudio.aStreamCount = streamCount;
				iAudio.aStreamIndex = 0;
				__PrepareAudioItem(item, mediaTypeA);
			}
			else if(mediaType == MediaTypes.Image)
			{
				IPPropertiesImage iImage = item as IPPropertiesImage;
				__PrepareImageItem(item, mediaTypeI);
				// Images narrower than 8 pixels are rejected after their properties are read.
				if(iImage.iWidth < 8)
				{
					throw new MediaDetectException(MediaDetectResult.UnsupportedImageFormat);
				}
			}
			// The item name always mirrors the title derived from the file name.
			item.Name = iTags.Title;
			return item;
		}


		//***********************************************************************
		//	__GetMappedResult - Convert an HRESULT to a MediaDetectResult.
		//		Unrecognised HRESULTs are reported as an unknown file type.
		//***********************************************************************
		private static MediaDetectResult __GetMappedResult(uint hr)
		{
			switch(hr)
			{
			case 0x80040240:
				return MediaDetectResult.UnknownFileType;
			case 0x8004025C:
				return MediaDetectResult.UnsupportedAudioFormat;
			case 0x8004025D:
				return MediaDetectResult.UnsupportedVideoFormat;
			case 0x80040241:
				return MediaDetectResult.MissingComponents;
			case 0x00040254:
				return MediaDetectResult.MediaTypeIgnored;
			case 0x00040245:
				return MediaDetectResult.SomeDataIgnored;
			case 0x80040200:
				return MediaDetectResult.InvalidMediaType;
			case 0x80040201:
				return MediaDetectResult.InvalidMediaType;
			case 0x8004022F:
				return MediaDetectResult.UnknownFileType;
			case 0x80030002:
				return MediaDetectResult.AccessDenied;
			}
			return MediaDetectResult.UnknownFileType;
		}


		//***********************************************************************
		//	__PrepareItem - Video
		//***********************************************************************
		private static void __PrepareVideoItem(IPMediaItem item, AMMediaType mediaTypeA, AMMediaType mediaTypeV)
		{
			// The video stream must carry a video info header, otherwise the file is rejected; a
			// null mediaTypeV is not guarded here.
			if(AMMediaTypeHelper.IsVideoFormat(mediaTypeV) == false)
			{
				throw new MediaDetectException(MediaDetectResult.UnsupportedVideoFormat);
			}
			VideoInfoHeader vStreamHdr	= AMMediaTypeHelper.GetVideoInfoHeader(mediaTypeV);

			IPPropertiesVideo iVideo = item as IPPropertiesVideo;
			iVideo.vDisplayMode	= DisplayModes.Standard;
			iVideo.vStreamSubtype = mediaTypeV.subtype;
			iVideo.vBitRate = (int)vStreamHdr.dwBitRate;
			// AvgTimePerFrame is in 100-nanosecond units, so 1e7 divided by it gives frames per
			// second, for example 400000 gives 25.0; a zero value leaves the frame rate at 0
			// instead of dividing by zero.
			iVideo.vFrameRate = vStreamHdr.AvgTimePerFrame == 0 ? 0 : 1e7 / vStreamHdr.AvgTimePerFrame;
			iVideo.vWidth = vStreamHdr.bmiHeader.biWidth;
			iVideo.vHeight = vStreamHdr.bmiHeader.biHeight;
			iVideo.vBitsPerPixel = vStreamHdr.bmiHeader.biBitCount;
			iVideo.vCompressionType = (int)vStreamHdr.bmiHeader.biCompression;

			// The aspect ratio is set only when both pixels-per-meter values are non-zero;
			// otherwise vAspectRatio keeps whatever the item already held.
			if((vStreamHdr.bmiHeader.biXPelsPerMeter != 0) && (vStreamHdr.bmiHeader.biYPelsPerMeter != 0))
			{
				iVideo.vAspectRatio = (double)vStreamHdr.bmiHeader.biYPelsPerMeter / (double)vStreamHdr.bmiHeader.biXPelsPerMeter;
			}
					
			// Audio is optional for video: a missing or non-audio stream leaves the audio fields
			// untouched instead of throwing.
			if(AMMediaTypeHelper.IsAudioFormat(mediaTypeA) == true)
			{
				IPPropertiesAudio iAudio = item as IPPropertiesAudio;
				__PrepareAudioFormat(iAudio, mediaTypeA);
			}

			//---------------------------------------------------------------
			//	Masquerade as a music album for playlist file generation
			//---------------------------------------------------------------
			IPPropertiesStorage iStorage = item as IPPropertiesStorage;
			IPPropertiesTags iTags = item as IPPropertiesTags;
			// Album becomes a disc or series name derived from the path, and Genre the folder
			// name, so videos can be grouped like music albums.
			iTags.Album = __GetVideoAlbumName(iStorage.StoragePath);
			iTags.Genre = FileHelper.GetFolderName(iStorage.StoragePath);

			//---------------------------------------------------------------
			//	WavHubHelper (DivX Relevant)
			//---------------------------------------------------------------
			if(iStorage.FileSubtype == MediaSubType.Avi)
			{
				string fcc = DirectShowHelper.GetFCC(iVideo.vCompressionType);

				if(fcc != "DIVX" && fcc != "34PM" && fcc != "24PM" && 
					fcc != "3VID" && fcc != "4VID" && 
					fcc != "XVID" && fcc != "04XD" && fcc != "05XD" &&
					fcc != "DSVD" && fcc != "GPJM") // (Smart Sampling JPEG)
				{
					throw new MediaDetectException(MediaDetectResult.UnsupportedVideoFormat);
				}
			}
		}


		//***********************************************************************
		//	__PrepareItem - Audio
		//***********************************************************************
		private static void __PrepareAudioItem(IPMediaItem item, AMMediaType mediaType)
		{
			IPPropertiesAudio iAudio = item as IPPropertiesAudio;
			// Throws UnsupportedAudioFormat if the stream lacks a wave format header, before any
			// file-type rule is applied.
			__PrepareAudioFormat(iAudio, mediaType);

			//---------------------------------------------------------------
			//	PCM Audio File Format
			//---------------------------------------------------------------
			IPPropertiesStorage iStorage = item as IPPropertiesStorage;
			// Uncompressed PCM files must be 8- or 16-bit and carry the PCM format tag; FLAC files
			// must be 16-bit. Other subtypes have no extra limits.
			if(iStorage.FileSubtype == MediaSubType.PCM)
			{
				if(iAudio.aBitsPerSample != 8 && iAudio.aBitsPerSample != 16)
				{
					throw new MediaDetectException(MediaDetectResult.UnsupportedAudioFormat);
				}
				if(iAudio.aCompressionType != FormatTag.PCM)
				{
					throw new MediaDetectException(MediaDetectResult.UnsupportedAudioFormat);
				}
			}
			//---------------------------------------------------------------
			//	FLAC Audio File
			//---------------------------------------------------------------
			else if(iStorage.FileSubtype == MediaSubType.FLAC)
			{
				if(iAudio.aBitsPerSample != 16)
				{
					throw new MediaDetectException(MediaDetectResult.UnsupportedAudioFormat);
				}
			}
		}

		//***********************************************************************
		//	__PrepareItem - Image
		//***********************************************************************
		private static void __PrepareImageItem(IPMediaItem item, AMMediaType mediaType)
		{
			IPPropertiesImage iImage = item as IPPropertiesImage;
			// Display mode and rotation are reset before the format check, so a rejected item that
			// was passed in for update has already had these two fields changed.
			iImage.iDisplayMode = DisplayModes.Standard;
			iImage.iRotation = 0;

			if(AMMediaTypeHelper.IsVideoFormat(mediaType) == false)
			{
				throw new MediaDetectException(MediaDetectResult.UnsupportedVideoFormat);
			}
			// Images are described by the same bitmap header as video frames; width, height, bit
			// depth and compression are copied from it.
			VideoInfoHeader videoHeader	= AMMediaTypeHelper.GetVideoInfoHeader(mediaType);

			iImage.iWidth = videoHeader.bmiHeader.biWidth;
			iImage.iHeight = videoHeader.bmiHeader.biHeight;
			iImage.iBitsPerPixel = videoHeader.bmiHeader.biBitCount;
			iImage.iCompressionType = (int)videoHeader.bmiHeader.biCompression;
		}


		//***********************************************************************
		//	__PrepareAudioFormat
		//***********************************************************************
		private static void __PrepareAudioFormat(IPPropertiesAudio iAudio, AMMediaType mediaType)
		{
			if(AMMediaTypeHelper.IsAudioFormat(mediaType) == false)
			{
				throw new MediaDetectException(MediaDetectResult.UnsupportedAudioFormat);
			}
			WaveFormatEx audioFormat = AMMediaTypeHelper.GetWaveFormatEx(mediaType);

			iAudio.aStreamSubtype = mediaType.subtype;
			// Plain copies from WAVEFORMATEX; aBitRate is bytes per second times 8, so CD-quality
			// PCM with 176400 bytes/s gives 1,411,200.
			iAudio.aSampleRate = (int)audioFormat.nSamplesPerSec;
			iAudio.aBitsPerSample = audioFormat.wBitsPerSample;
			iAudio.aChannels = audioFormat.nChannels;
			iAudio.aCompressionType = audioFormat.wFormatTag;
			iAudio.aBitRate = (int)audioFormat.nAvgBytesPerSec * 8;

			//---------------------------------------------------------------
			//	MPEG Audio Stuff
			//---------------------------------------------------------------
			if(audioFormat.wFormatTag == (int)WAVE_FORMAT.WAVE_FORMAT_MPEG)
			{
				Mpeg1WaveFormat mp3Format = (Mpeg1WaveFormat)Marshal.PtrToStructure(mediaType.pbFormat, typeof(Mpeg1WaveFormat));
				iAudio.aCompressionSubtype = mp3Format.fwHeadLayer;
				iAudio.aBitRate = (int)mp3Format.dwHeadBitrate;
			}
		}

		//***********************************************************************
		//	__GetVideoAlbumName - Masquerade as a music album for playlist generation
		//***********************************************************************
		private static string __GetVideoAlbumName(string path)
		{		
			string filename = Path.GetFileName(path);
			if(Regex.IsMatch(filename, @"(VTS_[0-9][0-9]_[0-9]\.VOB)$", RegexOptions.IgnoreCase))
			{
				//-------------------------------------------------------
				//	Trim "\VIDEO_TS\"
				//-------------------------------------------------------
				string adjustedPath = path.Replace("\\VIDEO_TS\\", "\\");
				string dvdName = FileHelper.GetFolderName(adjustedPath);
				return dvdName == string.Empty ? "DVD" : dvdName;
			}
			else if(Regex.IsMatch(filename, @"(AVSEQ[0-9][0-9]\.DAT)$", RegexOptions.IgnoreCase))
			{
				//-------------------------------------------------------
				//	Trim "\MPEGAV\"
				//-------------------------------------------------------
				string adjustedPath = path.Replace("\\MPEGAV\\", "\\");
				string vcdName = FileHelper.GetFolderName(adjustedPath);
				return vcdName == string.Empty ? "VCD" : vcdName;
			}
			else 
			{
				//-------------------------------------------------------
				//	Trim digits .. a bit daft
				//-------------------------------------------------------
				filename = Path.GetFileNameWithoutExtension(path);
				// Scans backwards over trailing digits; the loop stops at index 0, so the first
				// character is never examined.
				int i = filename.Length - 1;
				while(0 < i && Char.IsDigit(filename[i]))
				{
					i--;
				}
				// Trims only when some digits were removed and something remains before them. For
				// example "Episode 12" stops at the space (index 7), giving "Episode " trimmed to
				// "Episode", while "Movie" and "123" both come back unchanged.
				if(0 < i && i < filename.Length - 1)
				{
					// After the digits are cut, trailing spaces, dots, underscores and hyphens are
					// trimmed, so "Show_03" also becomes "Show".
					return filename.Substring(0, i+1).TrimEnd(" ._-".ToCharArray());
				}
				return Path.GetFileNameWithoutExtension(path);
			}
		}
	}
}
