/*
 * Bit flags used when creating an item from a file; Full has the same value as AddTags (1).
 */
using System;


namespace WELTETIX.BaseMedia
{
	[Flags]
	public enum CreateFromFileFlags
	{
		Clear		= 0,
		AddTags		= 1,
		Full		= AddTags,
	}
}
