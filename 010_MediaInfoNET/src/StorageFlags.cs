/*
 * Storage state bits with aliases: FILE_INACCESSIBLE and Absent equal IsOffline (8), and Protected
 * equals Encrypted (128).
 */
using System;


namespace WELTETIX.BaseMedia
{
	[Flags]
	public enum StorageFlags
	{
		Clear			=			0,
		InProgress		=			1 << 1,
		Encrypted		=			1 << 7,
		WMDRM_SecurityLevelLow		= 1 << 16,
		WMDRM_LicenceNotAquired		= 1 << 17,
		IsOffline = 1 << 3, FILE_INACCESSIBLE = IsOffline, Absent = IsOffline, Protected = Encrypted, FullShared = 1 << 4
	}
}
