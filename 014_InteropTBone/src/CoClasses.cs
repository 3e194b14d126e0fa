/*
 * Coclass interfaces, so that callers can write new MediaConverter(), new MediaImporter() or new
 * MediaPlayer(). The CoClass attribute on each names the class the compiler creates and then casts
 * to that interface.
 */
using System.Runtime.InteropServices;
namespace WELTETIX.TBone
{
	[ComImport, Guid("cd4a1cd3-a90c-4a81-b4a9-8fabeec65cb2"), CoClass(typeof(MediaConverterClass))]
	public interface MediaConverter : IMediaConverter, IMediaEventSink_Event
	{
	}

	[ComImport, Guid("98a80ff0-d212-419e-8e6a-6e89c6634631"), CoClass(typeof(MediaImporterClass))]
	public interface MediaImporter : IMediaImporter
	{
	}

	[ComImport, Guid("da11c998-8c20-4ef7-891e-e305dcae1d5d"), CoClass(typeof(MediaPlayerClass))]
	public interface MediaPlayer : IMediaPlayer
	{
	}
}
