/*
 * Gallery item kinds as bit flags; All combines Video, Audio and Image (7).
 */
using System;

namespace TvApp.Gallery
{
	[Flags]
	public enum GalleryItemType
	{
		Unknown		=	0,
		Video			=	1,
		Audio			=	2,
		Image			=	4,
		All				=	Video | Audio | Image
	}
}
