/*
 * Flag set that AddRecordingTask and UpdateRecordingTask take; values combine bitwise.
 */
using System;

namespace WELTETIX.TV.Remoting
{
	[Flags]
	public enum EditOptions
	{
		None = 0x0000,
		RemoveOverlappingOffsets = 0x0001,
	}
}
