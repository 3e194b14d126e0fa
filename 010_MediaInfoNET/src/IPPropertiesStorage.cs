/*
 * Storage properties; ThumbnailProvider casts items to this interface and opens the file named by
 * StoragePath.
 */
using System;


namespace WELTETIX.BaseMedia
{
	public interface IPPropertiesStorage
	{
		long FileSize {get; set;}
		Guid FileType {get; set;}
		Guid FileSubtype {get; set;}
		string Hash {get; set;}
		StorageFlags StorageFlags {get; set;}
		string StoragePath {get; set;}
		StorageTypes StorageType {get; set;}
		string StorageSubtype {get; set;}
	}
}
