/*
 * Bit flags for media kinds, with All equal to 7; the uppercase names and Book are aliases, and
 * Book has the same value as Image.
 */
using System;


namespace WELTETIX.BaseMedia
{
	[Flags]
	public enum MediaTypes
	{
		Unknown		= 0,
		Audio		= 1,
		Video		= 2,
		Image		= 4,
		All			= Audio | Video | Image,
		None = Unknown, AUDIO = Audio, VIDEO = Video, IMAGE = Image, Book = Image,
	}
}
