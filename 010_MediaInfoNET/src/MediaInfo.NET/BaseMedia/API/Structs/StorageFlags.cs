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
		WMDRM_LicenceNotAquired		= 1 << 17
	}
}
