/*
 * Builds a thumbnail Image for a media item according to its MediaType. Images are scaled from the
 * file on disk and rotated by iRotation; videos come as an HBITMAP from an IMediaImporter; audio
 * uses the front-cover picture from the file's tags. The importer is created on first use and
 * released when the provider is disposed or finalized. Every public overload passes to
 * CreateThumbnailCore and uses 256x256 when no size is given. Decoding failures are caught and
 * yield null.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

using WELTETIX.Misc.Util;
using WELTETIX.Misc.DirectShow;
using WELTETIX.Misc.DirectShow.TBone;


namespace WELTETIX.BaseMedia
{
	public class ThumbnailProvider : System.IDisposable
	{

		#region constructor/destructor
		public ThumbnailProvider()
		{
		}


		/// <summary>
		/// Finalizer path; Dispose(bool) releases the importer whatever value the flag has.
		/// </summary>
		~ThumbnailProvider()
		{
			Dispose(false);
		}


		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}


		void Dispose(bool bDisposing)
		{
			if (!m_bDisposed)
			{
				if (m_MediaImporter != null)
				{
					// Calls ReleaseComObject until the wrapper's count reaches 0, so no reference
					// held through this wrapper stays alive. IsComObject skips the loop for a
					// managed object.
					while(Marshal.IsComObject(m_MediaImporter) && Marshal.ReleaseComObject(m_MediaImporter) > 0) {}
					m_MediaImporter = null;
				}

				// Makes further Dispose calls do nothing.
				m_bDisposed = true;
			}
		}
		#endregion constructor/destructor


		#region public
		/// <summary>
		/// Uses a 256x256 bounding box and no callback.
		/// </summary>
		public Image CreateThumbnail(IPMediaItem mediaItem)
		{
			return this.CreateThumbnailCore(mediaItem, new Size(256, 256), null);
		}

		public Image CreateThumbnail(IPMediaItem mediaItem, Size size)
		{
			return this.CreateThumbnailCore(mediaItem, size, null);
		}

		public Image CreateThumbnail(IPMediaItem mediaItem, ThumbnailProviderDoneEventHandler callback)
		{
			return this.CreateThumbnailCore(mediaItem, new Size(256, 256), callback);
		}

		public Image CreateThumbnail(IPMediaItem mediaItem, Size size, ThumbnailProviderDoneEventHandler callback)
		{
			return this.CreateThumbnailCore(mediaItem, size, callback);
		}
		#endregion public


		#region protected
		/// <summary>
		/// Any non-null callback throws, so every call is synchronous. Book equals Image and takes
		/// the image path. Unknown or combined values such as All match no case and throw
		/// ArgumentException.
		/// </summary>
		public Image CreateThumbnailCore(IPMediaItem mediaItem, Size size, ThumbnailProviderDoneEventHandler callback)
		{
			if (callback != null) throw new System.Exception("Async creation currently not supported. Implement me !");

			switch (mediaItem.MediaType)
			{
				case MediaTypes.Image:
					return CreateImageThumbnail(mediaItem, size);
				case MediaTypes.Video:
					return CreateVideoThumbnail(mediaItem, size);
				case MediaTypes.Audio:
					return CreateAudioThumbnail(mediaItem, size);
				default:
					throw new System.ArgumentException("Unsupported MediaType", "mediaItem");
			}
		}


		/// <summary>
		/// Creates the importer lazily. If the 'as' cast yields null, the field stays null and the
		/// next read tries again.
		/// </summary>
		protected IMediaImporter IMediaImporter
		{
			get
			{
				if (m_MediaImporter == null)
				{
					m_MediaImporter = new MediaImporter() as IMediaImporter;
				}				
				return m_MediaImporter;
			}
		}
		#endregion protected



		#region protected
		protected Image CreateImageThumbnail(IPMediaItem mediaItem, Size size)
		{
			// This cast sits outside the try, so an item lacking storage properties throws
			// InvalidCastException to the caller.
			IPPropertiesStorage Storage = (IPPropertiesStorage)mediaItem;
			string FileName = Storage.StoragePath;
			if (!System.IO.File.Exists(FileName)) return null;

			Image image = null;
			Image thumbnail = null;
			try
			{
				using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read))
				{
					// An image loaded from a stream needs that stream open, so the thumbnail is
					// made inside the using block before the stream closes.
					image = Image.FromStream(fs, false, false);
					
					double scaleX = (double)image.Width/(double)size.Width;
					double scaleY = (double)image.Height/(double)size.Height;
					// The larger ratio fits both sides inside size while keeping the aspect ratio.
					// For example, 1024x768 into 256x256 gives scaleX 4, scaleY 3 and scale 4, so
					// the thumbnail is 256x192. A 128x64 source gives scale 0.5 and is enlarged to
					// 256x128.
					double scale = Math.Max(scaleX, scaleY);

					thumbnail = image.GetThumbnailImage((int)(image.Width/scale), (int)(image.Height/scale), null, IntPtr.Zero);
					// The angle is truncated to int, and only 90, 180 or 270 rotate. Other values
					// such as 45 or -90 leave the thumbnail as is. Rotating by 90 or 270 swaps its
					// sides, so 256x192 becomes 192x256.
					switch ((int)((IPPropertiesImage)mediaItem).iRotation)
					{
						case 90:
							thumbnail.RotateFlip(RotateFlipType.Rotate90FlipNone);
							break;
						case 180:
							thumbnail.RotateFlip(RotateFlipType.Rotate180FlipNone);
							break;
						case 270:
							thumbnail.RotateFlip(RotateFlipType.Rotate270FlipNone);
							break;
					}
				}
			}
			catch (System.Exception){}
			finally
			{
				// Disposes the full-size image on every path; the returned thumbnail is a separate
				// Image that the caller owns.
				if (image != null) image.Dispose();
			}

			return thumbnail;
		}


		protected Image CreateVideoThumbnail(IPMediaItem mediaItem, Size size)
		{
			try
			{
				IPPropertiesStorage Storage = (IPPropertiesStorage)mediaItem;
				string FileName = Storage.StoragePath;

				IntPtr hBitmap = IntPtr.Zero;
				// Rounds the width down to a multiple of 4, so 250 becomes 248 and 3 becomes 0.
				// Height 0 is passed and size.Height is not used.
				uint uiWidth = (uint)(size.Width/4 * 4);
				uint uiHeight = 0;
				// The using block covers only the importer call.
				using (WELTETIX.QUASL.PWatch PW = new WELTETIX.QUASL.PWatch("TBone.GetThumbnail: " + FileName))
				{
					hBitmap = IMediaImporter.GetThumbnail(FileName, uiWidth, uiHeight);
				}

				try
				{
					// FromHbitmap builds a separate Bitmap and leaves the GDI handle owned here,
					// so the finally block deletes it after the copy.
					return System.Drawing.Image.FromHbitmap(hBitmap);
				}
				finally
				{
					if (hBitmap != IntPtr.Zero) WELTETIX.Misc.Windows.GDI32.DeleteObject(hBitmap);
				}
			}
			catch (System.Exception){}
			// Reached after any exception in the block, including a failed storage cast or an
			// importer error.
			return null;
		}


		protected Image CreateAudioThumbnail(IPMediaItem mediaItem, Size size)
		{
			IPPropertiesStorage Storage = (IPPropertiesStorage)mediaItem;
			string FileName = Storage.StoragePath;
			// The file check runs first, so a missing file returns null even when BaseMedia is not
			// initialized.
			if (!System.IO.File.Exists(FileName)) return null;
			// Thrown outside the try, so this error reaches the caller instead of becoming null.
			if (!BaseMedia.IsInitialized) throw new System.Exception("Call BaseMedia.Initialize / Terminate in your app main function before / after working with BaseMedia.dll");

			try
			{
				// The tag reader is chosen from the file name. If the front-cover tag is not an
				// Image, the 'as' cast returns null.
				MediaTag MT = MediaTag.CreateInstance(MediaTag.TypeFromFilename(FileName));
				MT.ReadFromFile(FileName, MediaTag.Flags.Clear);
				return MT.GetTag(MediaTag.Tags.FrontCoverPicture) as System.Drawing.Image;
			}
			catch (System.Exception){}

			return null;
		}
		#endregion


		#region private data
		/// <summary>
		/// Set once by Dispose(bool) to guard against a second release.
		/// </summary>
		private bool m_bDisposed;
		/// <summary>
		/// Filled lazily by the IMediaImporter property, then released and set to null in Dispose.
		/// </summary>
		private IMediaImporter m_MediaImporter;
		#endregion private data
	}
}
