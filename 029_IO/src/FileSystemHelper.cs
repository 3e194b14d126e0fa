using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WELTETIX.Misc.IO
{
	/// <summary>
	/// Collects information about Windows file system
	/// </summary>
	public class FileSystemHelper
	{
		#region Constants


		#region Drive type

		/// <summary>
		/// The drive type cannot be determined
		/// </summary>
		public const int DRIVE_UNKNOWN = 0;

		/// <summary>
		///  The root path is invalid; for example, there is no volume
		///  mounted at the specified path
		/// </summary>
		public const int DRIVE_NO_ROOT_DIR = 1;

		/// <summary>
		/// The drive has removable media; for example, a floppy drive,
		/// thumb drive, or flash card reader
		/// </summary>
		public const int DRIVE_REMOVABLE = 2;

		/// <summary>
		/// The drive has fixed media; for example, a hard disk drive or 
		/// flash drive
		/// </summary>
		public const int DRIVE_FIXED = 3;

		/// <summary>
		/// The drive is a remote (network) drive
		/// </summary>
		public const int DRIVE_REMOTE = 4;

		/// <summary>
		/// The drive is a CD-ROM drive
		/// </summary>
		public const int DRIVE_CDROM = 5;

		/// <summary>
		/// The drive is a RAM disk
		/// </summary>
		public const int DRIVE_RAMDISK = 6;
		#endregion

		#region SHFILEOPSTRUCT

		/// <summary>
		/// Move the files specified by pFrom to the location specified by pTo
		/// </summary>
		public const uint FO_MOVE    = 0x0001;

		/// <summary>
		/// Copy the files specified by pFrom to the location specified by pTo
		/// </summary>
		public const uint FO_COPY    = 0x0002;

		/// <summary>
		///  Delete the files specified by pFrom
		/// </summary>
		public const uint FO_DELETE  = 0x0003;

		/// <summary>
		/// Rename the file specified by pFrom. pTo is ignored
		/// </summary>
		public const uint FO_RENAME  = 0x0004;

		/// <summary>
		/// The pTo member specifies multiple destination files (one for
		/// each source file in pFrom) rather than one directory where all
		/// source files are to be deposited
		/// </summary>
		public const ushort FOF_MULTIDESTFILES      = 0x0001;

		/// <summary>
		/// Not used
		/// </summary>
		public const ushort FOF_CONFIRMMOUSE        = 0x0002;

		/// <summary>
		/// Do not display a progress dialog box
		/// </summary>
		public const ushort FOF_SILENT              = 0x0004;

		/// <summary>
		/// Give the file being operated on a new name in a move, copy, or
		/// rename operation if a file with the target name already exists
		/// </summary>
		public const ushort FOF_RENAMEONCOLLISION   = 0x0008;

		/// <summary>
		/// Respond with "Yes to All" for any dialog box that is displayed
		/// </summary>
		public const ushort FOF_NOCONFIRMATION      = 0x0010;

		/// <summary>
		/// The pTo member contains the names of the destination files,
		/// and the lpszProgressTitle member contains the name of the
		/// source files. This flag enables the user to map several short
		/// file names to their corresponding long file names
		/// </summary>
		public const ushort FOF_WANTMAPPINGHANDLE   = 0x0020;

		/// <summary>
		/// Preserve Undo information, if possible
		/// </summary>
		public const ushort FOF_ALLOWUNDO           = 0x0040;

		/// <summary>
		/// Perform the operation only on files (not on subdirectories)
		/// if a wildcard file name (*.*) is specified
		/// </summary>
		public const ushort FOF_FILESONLY           = 0x0080;

		/// <summary>
		/// Display a progress dialog box but do not show the file names
		/// </summary>
		public const ushort FOF_SIMPLEPROGRESS      = 0x0100;

		/// <summary>
		/// Do not ask the user to confirm the creation of a new directory
		/// if the operation requires one to be created
		/// </summary>
		public const ushort FOF_NOCONFIRMMKDIR      = 0x0200;

		/// <summary>
		/// Do not display a user interface if an error occurs
		/// </summary>
		public const ushort FOF_NOERRORUI           = 0x0400;

		/// <summary>
		/// Do not copy the security attributes of the file or directory
		/// </summary>
		public const ushort FOF_NOCOPYSECURITYATTRIBS = 0x0800;

		/// <summary>
		/// Only operate in the local directory. Don't operate 
		/// recursively into subdirectories
		/// </summary>
		public const ushort FOF_NORECURSION         = 0x1000;

		/// <summary>
		/// Do not move connected files as a group. Only move the
		/// specified files
		/// </summary>
		public const ushort FOF_NO_CONNECTED_ELEMENTS = 0x2000;

		/// <summary>
		/// Send a warning if a file is being destroyed during a delete
		/// operation rather than recycled
		/// </summary>
		public const ushort FOF_WANTNUKEWARNING     = 0x4000;

		/// <summary>
		/// Treat reparse points as objects, not containers
		/// </summary>
		public const ushort FOF_NORECURSEREPARSE    = 0x8000;
		#endregion

		#region SHGetFolderPath

		/// <summary>
		/// Version 4.71. The desktop (directory object)
		/// </summary>
		public const int CSIDL_DESKTOP                      = 0x0000;
		
		/// <summary>
		/// Version 4.71. The Internet Explorer icon on the desktop
		/// </summary>
		public const int CSIDL_INTERNET                     = 0x0001;
		
		/// <summary>
		/// Version 4.71. The Start menu
		/// </summary>
		public const int CSIDL_PROGRAMS                     = 0x0002;
		
		/// <summary>
		/// Version 4.71. The virtual folder containing the Control Panel
		/// </summary>
		public const int CSIDL_CONTROLS                     = 0x0003;
		
		/// <summary>
		/// Version 4.71. The virtual folder containing printers
		/// </summary>
		public const int CSIDL_PRINTERS                     = 0x0004;
		
		/// <summary>
		/// Version 4.71. The file system directory that serves 
		/// as a common repository for documents
		/// </summary>
		public const int CSIDL_PERSONAL                     = 0x0005;
		
		/// <summary>
		/// Version 4.71. The file system directory that serves 
		/// as a common repository for the user's favorite items 
		/// </summary>
		public const int CSIDL_FAVORITES                    = 0x0006;

		/// <summary>
		/// Version 4.71. The file system directory that corresponds 
		/// to the user's Startup program group
		/// </summary>
		public const int CSIDL_STARTUP                      = 0x0007;

		/// <summary>
		/// Version 4.71. The file system directory that contains the 
		/// user's most recently used documents
		/// </summary>
		public const int CSIDL_RECENT                       = 0x0008;

		/// <summary>
		/// Version 4.71. The file system directory that contains 
		/// Send To menu items
		/// </summary>
		public const int CSIDL_SENDTO                       = 0x0009;

		/// <summary>
		/// Version 4.71. The virtual folder containing the 
		/// objects in the user's Recycle Bin
		/// </summary>
		public const int CSIDL_BITBUCKET                    = 0x000a;

		/// <summary>
		/// Version 4.71. The file system directory containing 
		/// Start menu items
		/// </summary>
		public const int CSIDL_STARTMENU                    = 0x000b;

		/// <summary>
		/// Version 4.71. The file system directory used to 
		/// physically store a user's common repository of documents
		/// </summary>
		public const int CSIDL_MYDOCUMENTS                  = 0x000c;

		/// <summary>
		/// Version 5.0. The file system directory that serves 
		/// as a common repository for music files
		/// </summary>
		public const int CSIDL_MYMUSIC                      = 0x000d;

		/// <summary>
		/// Version 5.0. The file system directory that serves 
		/// as a common repository for video files
		/// </summary>
		public const int CSIDL_MYVIDEO                      = 0x000e;

		/// <summary>
		/// Version 4.71. The file system directory used to 
		/// physically store file objects on the desktop
		/// </summary>
		public const int CSIDL_DESKTOPDIRECTORY             = 0x0010;

		/// <summary>
		/// Version 4.71. My Computer
		/// </summary>
		public const int CSIDL_DRIVES                       = 0x0011;

		/// <summary>
		/// Version 4.71. Network Neighborhood (My Network Places)
		/// </summary>
		public const int CSIDL_NETWORK                      = 0x0012;

		/// <summary>
		/// Version 4.71. A file system directory containing 
		/// the link objects that may exist in the My Network Places 
		/// virtual folder
		/// </summary>
		public const int CSIDL_NETHOOD                      = 0x0013;

		/// <summary>
		/// Version 4.71. A virtual folder containing fonts
		/// </summary>
		public const int CSIDL_FONTS                        = 0x0014;

		/// <summary>
		/// Version 5.0. The file system directory that serves
		/// as a common repository for document templates
		/// </summary>
		public const int CSIDL_TEMPLATES                    = 0x0015;

		/// <summary>
		/// Version 5.0. The file system directory that contains
		/// the programs and folders that appear on the Start
		/// menu for all users
		/// </summary>
		public const int CSIDL_COMMON_STARTMENU             = 0x0016;

		/// <summary>
		/// Version 5.0. The file system directory that contains 
		/// the directories for the common program groups that appear
		/// on the Start menu for all users
		/// </summary>
		public const int CSIDL_COMMON_PROGRAMS              = 0x0017;

		/// <summary>
		/// Windows 2000 and later. Not supported for Windows NT 4.0.
		/// The file system directory that contains the programs that
		/// appear in the Startup folder for all users
		/// </summary>
		public const int CSIDL_COMMON_STARTUP               = 0x0018;

		/// <summary>
		/// Windows 2000 and later. Not supported for Windows NT 4.0. The 
		/// file system directory that contains files and folders that 
		/// appear on the desktop for all users
		/// </summary>
		public const int CSIDL_COMMON_DESKTOPDIRECTORY      = 0x0019;

		/// <summary>
		/// Version 5.0. See Automation Objects and Shell Basics. The 
		/// file system directory that serves as a common repository for 
		/// application-specific data
		/// </summary>
		public const int CSIDL_APPDATA                      = 0x001a;

		/// <summary>
		/// Version 5.0. The file system directory that contains links 
		/// to printers
		/// </summary>
		public const int CSIDL_PRINTHOOD                    = 0x001b;

		/// <summary>
		/// Version 5.0. The file system directory that serves as a 
		/// data repository for local (non-roaming) applications
		/// </summary>
		public const int CSIDL_LOCAL_APPDATA                = 0x001c;

		/// <summary>
		/// Windows 2000 and later. The file system directory that 
		/// corresponds to the user's nonlocalized Startup program group
		/// </summary>
		public const int CSIDL_ALTSTARTUP                   = 0x001d;

		/// <summary>
		/// Windows 2000 and later. The file system directory that 
		/// corresponds to the nonlocalized Startup program group for 
		/// all users
		/// </summary>
		public const int CSIDL_COMMON_ALTSTARTUP            = 0x001e;

		/// <summary>
		/// Windows 2000 and later. The file system directory that 
		/// serves as a common repository for the user's favorite 
		/// streams and shortcuts
		/// </summary>
		public const int CSIDL_COMMON_FAVORITES             = 0x001f;

		/// <summary>
		/// Windows 2000 and later
		/// </summary>
		public const int CSIDL_INTERNET_CACHE               = 0x0020;

		/// <summary>
		/// Windows 2000 and later
		/// </summary>
		public const int CSIDL_COOKIES                      = 0x0021;

		/// <summary>
		/// Windows 2000 and later
		/// </summary>
		public const int CSIDL_HISTORY                      = 0x0022;

		/// <summary>
		/// Windows 2000 and later.  Not supported for Windows NT 4.0.
		/// The file system directory that serves as a common repository 
		/// for application-specific data
		/// </summary>
		public const int CSIDL_COMMON_APPDATA               = 0x0023;

		/// <summary>
		/// Windows 2000 and later. Not supported for Windows NT 4.0. 
		/// The Windows directory or SYSROOT
		/// </summary>
		public const int CSIDL_WINDOWS                      = 0x0024;

		/// <summary>
		/// Not supported for Windows NT 4.0. The Windows system 
		/// folder
		/// </summary>
		public const int CSIDL_SYSTEM                       = 0x0025;

		/// <summary>
		/// Not supported for Windows NT 4.0. The C:\Program Files folder
		/// </summary>
		public const int CSIDL_PROGRAM_FILES                = 0x0026;

		/// <summary>
		/// Windows 2000 and later. Not supported for Windows NT 4.0. 
		/// The file system directory that serves as a common 
		/// repository for image files
		/// </summary>
		public const int CSIDL_MYPICTURES                   = 0x0027;

		/// <summary>
		/// Windows NT 4.0, Windows 95 and later
		/// </summary>
		public const int CSIDL_PROFILE                      = 0x0028;

		/// <summary>
		/// Not supported for x86 systems.  For 64-bit systems, does not 
		/// retrieve the 32-bit Windows system folder.
		/// </summary>
		public const int CSIDL_SYSTEMX86                    = 0x0029;

		/// <summary>
		/// Not supported for x86 systems. Retrieves the 
		/// Program Files folder
		/// </summary>
		public const int CSIDL_PROGRAM_FILESX86             = 0x002a;

		/// <summary>
		/// Not supported for x86 systems. Retrieves the Program 
		/// Files\Common folder
		/// </summary>
		public const int CSIDL_PROGRAM_FILES_COMMON         = 0x002b;

		/// <summary>
		/// Not supported for x86 systems. Retrieves the common files 
		/// folder that is always installed in the 32-bit part of a 
		/// Program Files folder
		/// </summary>
		public const int CSIDL_PROGRAM_FILES_COMMONX86      = 0x002c;

		/// <summary>
		/// Windows 2000 and later. Not supported for Windows NT 4.0. 
		/// The file system directory that contains the templates that 
		/// are available to all users
		/// </summary>
		public const int CSIDL_COMMON_TEMPLATES             = 0x002d;

		/// <summary>
		/// Windows 2000 and later. Not supported for Windows NT 4.0. 
		/// The file system directory that serves as a common repository 
		/// for document templates
		/// </summary>
		public const int CSIDL_COMMON_DOCUMENTS             = 0x002e;

		/// <summary>
		/// Windows XP. The file system directory that is used to store 
		/// administrative tools that are available to all users
		/// </summary>
		public const int CSIDL_COMMON_ADMINTOOLS            = 0x002f;

		/// <summary>
		/// Windows XP. The file system directory that is used to store 
		/// administrative tools for an individual user. The MMC will save 
		/// customized consoles to this directory, and it will roam with 
		/// the user
		/// </summary>
		public const int CSIDL_ADMINTOOLS                   = 0x0030;

		/// <summary>
		/// Windows XP. The virtual folder that represents the Network 
		/// Connections application. The Network Connections folder is a 
		/// link to User-Defined Shell Folder Handler
		/// </summary>
		public const int CSIDL_CONNECTIONS                  = 0x0031;

		/// <summary>
		/// Windows XP. The file system directory that serves as a common 
		/// repository for music files for all users
		/// </summary>
		public const int CSIDL_COMMON_MUSIC                 = 0x0035;

		/// <summary>
		/// Windows XP. The file system directory that serves as a common 
		/// repository for image files for all users
		/// </summary>
		public const int CSIDL_COMMON_PICTURES              = 0x0036;

		/// <summary>
		/// Windows XP. The file system directory that serves as a common 
		/// repository for video files for all users
		/// </summary>
		public const int CSIDL_COMMON_VIDEO                 = 0x0037;

		/// <summary>
		/// Windows XP. The resource directory
		/// </summary>
		public const int CSIDL_RESOURCES                    = 0x0038;

		/// <summary>
		/// Windows XP. The localized resource directory
		/// </summary>
		public const int CSIDL_RESOURCES_LOCALIZED          = 0x0039;

		/// <summary>
		/// Windows XP. The file system directory that holds the links 
		/// to the Windows directory
		/// </summary>
		public const int CSIDL_COMMON_OEM_LINKS             = 0x003a;

		/// <summary>
		/// Windows XP. The file system directory that acts as a staging 
		/// area for files waiting to be written to CD
		/// </summary>
		public const int CSIDL_CDBURN_AREA                  = 0x003b;

		/// <summary>
		/// Windows XP. The folder that represents other computers in 
		/// your workgroup
		/// </summary>
		public const int CSIDL_COMPUTERSNEARME              = 0x003d;

		/// <summary>
		/// Combine with CSIDL_ value to force folder creation in SHGetFolderPath
		/// </summary>
		public const int CSIDL_FLAG_CREATE                  = 0x8000;

		/// <summary>
		/// Combine with CSIDL_ value to return an unverified folder path
		/// </summary>
		public const int CSIDL_FLAG_DONT_VERIFY             = 0x4000;

		/// <summary>
		/// For Windows XP: Combine with CSIDL_ value to insure non-alias 
		/// versions of the pidl
		/// </summary>
		public const int CSIDL_FLAG_NO_ALIAS                = 0x1000;

		/// <summary>
		/// For Windows XP: Combine with CSIDL_ value to indicate per-user 
		/// init (eg. upgrade) is occurring
		/// </summary>
		public const int CSIDL_FLAG_PER_USER_INIT           = 0x0800;

		/// <summary>
		/// Mask for all possible CSIDL_ flag values
		/// </summary>
		public const int CSIDL_FLAG_MASK                    = 0xFF00;



		/// <summary>
		/// Return the current value of the shell folder.
		/// </summary>
		public const uint SHGFP_TYPE_CURRENT                  = 0;

		/// <summary>
		/// Return the default value of the shell folder.
		/// </summary>
		public const uint SHGFP_TYPE_DEFAULT                  = 1;
		#endregion

		#region CopyProgressRoutine

		/// <summary>
		/// Continue the copy operation
		/// </summary>
		public const uint PROGRESS_CONTINUE       = 0;

		/// <summary>
		/// Cancel the copy operation and delete the destination file
		/// </summary>
		public const uint PROGRESS_CANCEL         = 1;

		/// <summary>
		/// Stop the copy operation. It can be restarted at a later time
		/// </summary>
		public const uint PROGRESS_STOP           = 2;

		/// <summary>
		/// Continue the copy operation, but stop invoking CopyProgressRoutine to report progress
		/// </summary>
		public const uint PROGRESS_QUIET          = 3;

		//
		// CopyProgressRoutine reasons
		//

		/// <summary>
		/// Another part of the data file was copied
		/// </summary>
		public const uint CALLBACK_CHUNK_FINISHED    = 0x00000000;

		/// <summary>
		/// Another stream was created and is about to be copied
		/// </summary>
		public const uint CALLBACK_STREAM_SWITCH     = 0x00000001;
		#endregion

		#region CopyFileEx
		
		/// <summary>
		/// The copy operation fails if lpNewFileName already exists.
		/// </summary>
		public const uint COPY_FILE_FAIL_IF_EXISTS         = 0x00000001;

		/// <summary>
		/// Progress of the copy is tracked in the target file in case the copy fails. 
		/// The failed copy can be restarted at a later time by specifying the same 
		/// values for lpExistingFileName and lpNewFileName as those used in the call that failed. 
		/// This can significantly slow down the copy operation as the new file may be flushed multiple times during the copy operation.
		/// </summary>
		public const uint COPY_FILE_RESTARTABLE            = 0x00000002;

		/// <summary>
		/// The file is copied and the original file is opened for write access.
		/// </summary>
		public const uint COPY_FILE_OPEN_SOURCE_FOR_WRITE  = 0x00000004;

		/// <summary>
		/// An attempt to copy an encrypted file succeeds even if the 
		/// destination copy cannot be encrypted.
		/// </summary>
		public const uint COPY_FILE_ALLOW_DECRYPTED_DESTINATION = 0x00000008;


		#endregion

		#region MoveFileEx
		
		/// <summary>
		/// If a file named lpNewFileName exists, it is replaced.
		/// The replacement is subject to security checks.
		/// </summary>
		public const uint MOVEFILE_REPLACE_EXISTING         = 0x00000001;

		/// <summary>
		/// If the file is to be moved to a different volume, the function simulates the 
		/// move by using the CopyFile and DeleteFile functions.
		/// </summary>
		public const uint MOVEFILE_COPY_ALLOWED             = 0x00000002;

		/// <summary>
		/// The system does not move the file until the operating system is restarted. 
		/// The system moves the file immediately after AUTOCHK is executed, but before 
		/// creating any paging files. Consequently, this parameter enables the function 
		/// to delete paging files from previous startups.
		/// </summary>
		public const uint MOVEFILE_DELAY_UNTIL_REBOOT       = 0x00000004;

		/// <summary>
		/// The function does not return until the file has actually been moved on the disk.
		/// 
		/// Setting this value guarantees that a move performed as a copy and delete operation 
		/// is flushed to disk before the function returns. The flush occurs at the end of the 
		/// copy operation. 
		/// 
		/// This value has no effect if MOVEFILE_DELAY_UNTIL_REBOOT is set.
		/// </summary>
		public const uint MOVEFILE_WRITE_THROUGH            = 0x00000008;

		/// <summary>
		/// Reserved for future use.
		/// </summary>
		public const uint MOVEFILE_CREATE_HARDLINK          = 0x00000010;

		/// <summary>
		/// The function fails if the source file is a link source, but the file cannot be tracked after the move. 
		/// This situation can occur if the destination is a volume formatted with the FAT file system.
		/// </summary>
		public const uint MOVEFILE_FAIL_IF_NOT_TRACKABLE    = 0x00000020;
		#endregion
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public FileSystemHelper()
		{
		}
		#endregion


		#region Win-API


		#region Volume


		#region GetDriveType
		/// <summary>
		/// Determines whether a disk drive is a removable, fixed, CD-ROM, RAM disk, or network drive
		/// </summary>
		/// <param name="rootPathName">
		/// The root directory for the drive. A trailing backslash is required. If this parameter is NULL, 
		/// the function uses the root of the current directory
		/// </param>
		/// <returns>
		/// If the function succeeds, the return value specifies the type of drive.
		/// 
		/// If the function fails, the return value is DRIVE_UNKNOWN
		/// </returns>
		[DllImport("KERNEL32.DLL", SetLastError=true)]
		public static extern int GetDriveType(string rootPathName);
		#endregion

		#region GetLogicalDrives

		/// <summary>
		/// Retrieves a bitmask representing the currently available disk drives
		/// </summary>
		/// <returns>
		/// If the function succeeds, the return value is a bitmask representing the currently available
		/// disk drives.
		/// 
		/// Bit position 0 (the least-significant bit) is drive A, bit position 1 is drive B, bit position
		/// 2 is drive C, and so on.
		/// 
		/// If the function fails, the return value is zero. To get extended error information, call
		/// GetLastError.
		/// </returns>
		[DllImport("KERNEL32.DLL", SetLastError=true)]
		public static extern uint GetLogicalDrives();
		#endregion

		#region GetVolumeInformation
		/// <summary>
		/// Retrieves information about the file system and volume associated 
		/// with the specified root directory
		/// </summary>
		/// <param name="lpRootPathName">
		/// Use the lpRootPathName parameter to specify the root directory of the volume you wish
		/// information about.
		/// </param>
		/// <param name="lpVolumeNameBuffer">
		/// Use the lpVolumeNameBuffer parameter to specify the address of a StringBuilder
		/// that receives the name of a specified volume. Set this
		/// parameter to use zero to indicate that you do not want to retrieve
		/// the volume name.
		/// </param>
		/// <param name="nVolumeNameSize">
		/// Use the nVolumeNameSize parameter to specify the length of the
		/// lpVolumeNameBuffer buffer
		/// </param>
		/// <param name="lpVolumeSerialNumber">
		/// Use the lpVolumeSerialNumber parameter to specify the address of a
		/// variable that receives the volume serial number. Set to zero if you do
		/// not wish to retrieve this information
		/// </param>
		/// <param name="lpMaximumComponentLength">
		/// Use the lpMaximumComponentLength parameter to specify the address
		/// of a variable that receives the maximum length, in TCHARs, of a file name
		/// component that is supported by the specified file system. A file name component
		/// is that portion of a file name between backslashes.
		/// 
		/// The value stored in lpMaximumComponentLength is used to indicate that
		/// long names are supported by the specified file system. For example, for a
		/// FAT file system supporting long names, the function stores the value 255,
		/// rather than the previous 8.3 indicator. Long names can also be supported
		/// on systems that use the NTFS file system.
		/// </param>
		/// <param name="lpFileSystemFlags">
		/// Use the lpFileSystemFlags parameters to specify the address of a variable that receives
		/// flags associated with the specified file system.
		/// </param>
		/// <param name="lpFileSystemNameBuffer">
		/// Use the lpFileSystemNameBuffer parameter to specify the address of a StringBuilder
		/// that receives the file system name (for example, FAT, HPFS, or NTFS).
		/// </param>
		/// <param name="nFileSystemNameSize">
		/// Use the nFileSystemNameSize parameter to specify the length of the lpFileSystemNameBuffer
		/// buffer
		/// </param>
		/// <returns>
		/// If all the requested information is retrieved, the return value is nonzero.
		/// 
		/// If not all the requested information is retrieved, the return value is zero.
		/// To get extended error information, call GetLastError.
		/// </returns>
		[DllImport("KERNEL32.DLL", SetLastError=true)]
		public static extern bool GetVolumeInformation(
		  string lpRootPathName,
		  StringBuilder lpVolumeNameBuffer,
		  int nVolumeNameSize,
		  out int lpVolumeSerialNumber,
		  out int lpMaximumComponentLength,
		  out int lpFileSystemFlags,
		  StringBuilder lpFileSystemNameBuffer,
		  int nFileSystemNameSize
		  );
		#endregion

		#region GetDiskFreeSpace
		/// <summary>
		/// Retrieves information about the specified disk, including the amount
		/// of free space on the disk
		/// </summary>
		/// <param name="lpRootPathName">
		/// Use the lpRootPathName parameter to specify the root directory
		/// that begins the path.
		/// </param>
		/// <param name="lpSectorsPerCluster">
		/// Use the lpSectorsPerCluster parameter to specify the address of a
		/// variable that receives the number of sectors per cluster
		/// </param>
		/// <param name="lpBytesPerSector">
		/// Use the lpBytesPerSector parameter to specify the address of a
		/// variable that receives the number of bytes per sector
		/// </param>
		/// <param name="lpNumberOfFreeClusters">
		/// Use the lpNumberOfFreeClusters parameter to specify the address of
		/// a variable that receives the total number of free clusters on the drive
		/// </param>
		/// <param name="lpTotalNumberOfClusters">
		/// Use the lpTotalNumberOfClusters parameter to specify the address of a
		/// variable that receives the total number of clusters on the drive
		/// </param>
		/// <returns>
		/// If the function succeeds, the return value is nonzero.
		/// 
		/// If the function fails, the return value is zero. To get extended error
		/// information, call GetLastError
		/// </returns>
		[DllImport("KERNEL32.DLL", SetLastError=true)]
		public static extern bool GetDiskFreeSpace(string lpRootPathName,
			out int lpSectorsPerCluster,
			out int lpBytesPerSector,
			out int lpNumberOfFreeClusters,
			out int lpTotalNumberOfClusters);

		/// <summary>
		/// Retrieves information about the amount of space that is available on a disk volume,
		/// which is the total amount of space, the total amount of free space, and the total amount
		/// of free space available to the user associated with the calling thread
		/// </summary>
		/// <param name="lpDirectoryName">
		/// Use the lpDirectoryName parameter to specify the name of a directory on a
		/// disk. The given path can be a UNC name
		/// </param>
		/// <param name="lpFreeBytesAvailable">
		/// Use the lpFreeBytesAvailable parameter to a pointer to a variable to receive the
		/// total number of free bytes on the disk that are available to the user associated with
		/// the calling thread
		/// </param>
		/// <param name="lpTotalNumberOfBytes">
		/// Use the lpTotalNumberOfBytes parameter to specifies a pointer to a variable that receives 
		/// the total number of bytes on the disk that are available to the user associated with 
		/// the calling thread
		/// </param>
		/// <param name="lpTotalNumberOfFreeBytes">
		/// Use the lpTotalNumberOfFreeBytes to specify a pointer to a variable that receives
		/// the total number of free bytes on the disk
		/// </param>
		/// <returns>
		/// If the function succeeds, the return value is nonzero.
		/// 
		/// If the function fails, the return value is zero. To get extended error information,
		/// call GetLastError
		/// </returns>
		[DllImport("KERNEL32.DLL", SetLastError=true)]
		public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,

			out ulong lpFreeBytesAvailable,
			out ulong lpTotalNumberOfBytes,
			out ulong lpTotalNumberOfFreeBytes);
		#endregion


		#endregion

		#region SHFILEOPSTRUCT

		#region SHGetFileInfo
		
		/// <summary>
		/// Retrieves information about an object in the file system, such as a file, 
		/// folder, directory, or drive root
		/// </summary>
		/// <param name="pszPath">
		/// A pointer to a null-terminated string of maximum length MAX_PATH that 
		/// contains the path and file name
		/// </param>
		/// <param name="dwFileAttributes">
		/// A combination of one or more file attribute flags (FILE_ATTRIBUTE_ values as 
		/// defined in Winnt.h). If uFlags does not include the SHGFI_USEFILEATTRIBUTES flag, 
		/// this parameter is ignored
		/// </param>
		/// <param name="psfi">
		/// Pointer to a SHFILEINFO structure to receive the file information
		/// </param>
		/// <param name="cbFileInfo">
		/// The size, in bytes, of the SHFILEINFO structure pointed to by the psfi parameter
		/// </param>
		/// <param name="uFlags">
		/// The flags that specify the file information to retrieve
		/// </param>
		/// <returns>
		/// Returns a value whose meaning depends on the uFlags parameter.
		/// 
		/// If uFlags does not contain the SHGFI_EXETYPE or SHGFI_SYSICONINDEX flag, 
		/// the return value is nonzero on success and zero on failure
		/// </returns>
		[DllImport("SHELL32.DLL")]
		public static extern IntPtr SHGetFileInfo(
		  string pszPath,
		  int dwFileAttributes,
		  [In, Out] SHFILEINFO psfi,
		  int cbFileInfo,
		  int uFlags
		  );
		#endregion

		#region SHFileOperation

		/// <summary>
		/// Copies, moves, renames, or deletes a file system object
		/// </summary>
		/// <param name="lpFileOp">
		/// Contains information that the function needs to carry out the specified operation
		/// </param>
		/// <returns>
		/// Returns zero if successful, or nonzero otherwise
		/// </returns>
		[DllImport("SHELL32.DLL")]
		public static extern int SHFileOperation(
			[In, Out] SHFILEOPSTRUCT lpFileOp
			);

		/// <summary>
		/// Moves specified file to RECYCLE BIN
		/// </summary>
		/// <param name="filename">
		/// File name
		/// </param>
		/// <returns>
		/// Returns zero if successful, or nonzero otherwise
		/// </returns>
		public static int MoveFileToRecycleBin(string filename)
		{
			// A new struct is built on every call, so calls share no state.
			SHFILEOPSTRUCT lpFileOp = new SHFILEOPSTRUCT();
			// A delete reads only pFrom, so pTo stays unset.
			lpFileOp.wFunc = FO_DELETE;
			// SHFileOperation reads pFrom as a list of names, each ending in a null character,
			// with one more null marking the end of the list. The appended '\0' ends the single
			// name, and the terminator added when the string is marshalled closes the list.
			// Without it the shell keeps reading past the name for further entries. Names that
			// contain wildcards are expanded by the shell, so "*.tmp" would recycle every match.
			lpFileOp.pFrom = filename + '\0';
			// FOF_ALLOWUNDO is what sends the file to the Recycle Bin; without it FO_DELETE
			// removes the file permanently. FOF_NOCONFIRMATION skips the "are you sure" prompt,
			// and FOF_SILENT hides the progress dialog. Together the flags are 0x0040 | 0x0010 |
			// 0x0004 = 0x0054. FOF_NOERRORUI is not part of the set, so an error can still show a
			// dialog.
			lpFileOp.fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT;
			// Zero means success. A nonzero value is the shell's own error code, not a value from
			// GetLastError.
			return SHFileOperation(lpFileOp);
		}

		#endregion

		#region SHGetFolderPath
		/// <summary>
		/// Gets the path of a folder that is identified by the CSIDL
		/// </summary>
		/// <param name="hwndOwner">
		/// Reserved. Set to NULL
		/// </param>
		/// <param name="nFolder">
		/// A CSIDL that identifies the folder whose path is to be retrieved.
		/// </param>
		/// <param name="hToken">
		/// An access token that can be used to represent a particular user. Set to NULL.
		/// </param>
		/// <param name="dwFlags">
		/// Flags that specify the path to be returned
		/// </param>
		/// <param name="pszPath">
		/// The null-terminated string that receives the path for a file system location.
		/// </param>
		/// <returns>
		/// Returns S_OK if successful, or an error value otherwise
		/// </returns>
		[DllImport("SHELL32.DLL")]
		public static extern uint SHGetFolderPath(
		  IntPtr hwndOwner,
		  int nFolder,
		  IntPtr hToken,
		  uint dwFlags,
		  StringBuilder pszPath
		  );

		/// <summary>
		/// Retrieves the path of specified CSIDL
		/// </summary>
		/// <param name="nFolder">
		/// A CSIDL that identifies the folder whose path is to be retrieved
		/// </param>
		/// <returns>
		/// Full path to requested CSIDL
		/// </returns>
		public static string SHGetFolderPath(int nFolder)
		{
			// 260 is MAX_PATH, the smallest buffer SHGetFolderPath accepts for the returned path.
			StringBuilder lpPath = new StringBuilder(260);
			// nFolder may carry flag bits as well as the folder id. For example, CSIDL_APPDATA |
			// CSIDL_FLAG_CREATE = 0x001a | 0x8000 = 0x801a also creates the folder if it does not
			// exist. SHGFP_TYPE_CURRENT returns the folder's current, possibly redirected,
			// location rather than its default one. No window or user token is passed, so the path
			// is that of the calling user. The HRESULT is not passed on; only the buffer's
			// contents reach the caller.
			SHGetFolderPath(IntPtr.Zero, nFolder, IntPtr.Zero, SHGFP_TYPE_CURRENT, lpPath);
			// Only the characters before the first null are read back, so the unused rest of the
			// 260-character buffer never shows up.
			return lpPath.ToString();
		}
		#endregion

		#endregion

		#region CopyFileEx

		/// <summary>
		/// Copies an existing file to a new file, notifying the application of its progress through
		/// a callback function
		/// </summary>
		/// <param name="lpExistingFileName">
		/// Pointer to a null-terminated string that specifies the name of an existing file
		/// </param>
		/// <param name="lpNewFileName">
		/// Pointer to a null-terminated string that specifies the filename of the new file
		/// </param>
		/// <param name="lpProgressRoutine">
		/// The address of a callback function called each time another portion of the file has been copied.
		/// </param>
		/// <param name="lpData">
		/// An argument to be passed to the callback function
		/// </param>
		/// <param name="dwCopyFlags">
		/// Flags that specify how the file is to be copied
		/// </param>
		/// <returns>
		/// Returns nonzero if successful
		/// </returns>
		[DllImport("KERNEL32.DLL")]
		public static extern int CopyFileEx(
			string lpExistingFileName,
			string lpNewFileName,
			[MarshalAs(UnmanagedType.FunctionPtr)]
			CopyProgressRoutine lpProgressRoutine,
			IntPtr lpData,
			ref int pbCancel,
			uint dwCopyFlags
			);

		#endregion

		#region MoveFileEx
		/// <summary>
		/// Moves an existing file or a directory, including its children, with 
		/// various move options.
		/// </summary>
		/// <param name="lpExistingFileName">
		/// Pointer to a null-terminated string that specifies the current 
		/// name of the file or directory on the local computer
		/// 
		/// If dwFlags specifies MOVEFILE_DELAY_UNTIL_REBOOT, the file cannot 
		/// exist on a remote share, because delayed operations are persistent 
		/// across a system restart, and the remote share may not be available.
		/// </param>
		/// <param name="lpNewFileName">
		/// Pointer to a null-terminated string that specifies the new name of 
		/// the file or directory on the local computer
		/// 
		///  Win9x (does not support UNICODE) 
		/// The destination file or directory must be on the same drive
		/// 
		/// Windows XP: 
		/// The destination file or directory can be on a different file system or drive
		/// </param>
		/// <param name="dwFlags">
		/// This parameter can be one or more of the following values
		/// </param>
		/// <returns>
		/// Returns nonzero if successful, or zero otherwise
		/// </returns>
		[DllImport("KERNEL32.DLL")]
		public static extern int MoveFileEx(
			string lpExistingFileName, 
			string lpNewFileName,
			uint dwFlags
			);

		/// <summary>
		/// Moves an existing file or a directory, including its children, 
		/// with progress notification
		/// </summary>
		/// <param name="lpExistingFileName">
		/// Pointer to a null-terminated string that specifies the current name of the file or directory on the local computer. 
		/// If dwFlags specifies MOVEFILE_DELAY_UNTIL_REBOOT, the file cannot exist on a remote share, because delayed operations 
		/// are persistent across a system restart, and the remote share may not be available.
		/// </param>
		/// <param name="lpNewFileName">
		/// Pointer to a null-terminated string that specifies the new name of the file on the local 
		/// computer. For Win9x (does not support Unicode) the destination file or directory must be 
		/// on the same drive. For Windows XP : the destination file or directory can be on a different 
		/// file system or drive.
		/// </param>
		/// <param name="lpData">
		/// Address of argument to be passed to the callback function
		/// </param>
		/// <param name="dwFlags">
		/// This parameter can be one or more of the standard MOVEFILE_*Flags values
		/// </param>
		/// <returns></returns>
		[DllImport("KERNEL32.DLL")]
		public static extern int MoveFileWithProgress(
			string lpExistingFileName, 
			string lpNewFileName,
			[MarshalAs(UnmanagedType.FunctionPtr)]
			CopyProgressRoutine lpProgressRoutine,
			IntPtr lpData,
			uint dwFlags
			);

		#endregion

		#region Short path / Long path

		/// <summary>
		/// With CharSet.Auto the runtime binds the wide entry point on NT systems, and LPTStr
		/// follows the same choice, so the buffer and the string agree in width. On success the
		/// result is the number of characters copied, not counting the terminator. If the buffer is
		/// too small, the result is the size needed including the terminator; on failure it is
		/// zero.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetLongPathName", CharSet = CharSet.Auto)]
		public static extern int GetLongPathName([MarshalAs(UnmanagedType.LPTStr)]
            string shortPath, [MarshalAs(UnmanagedType.LPTStr)]StringBuilder longPath,
            int longPathLength);

		/// <summary>
		/// The result follows the same rule as GetLongPathName: characters copied on success, the
		/// size needed if the buffer is too small, and zero on failure. Where a volume keeps no 8.3
		/// names, the "short" path can come back the same as the long one.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint="GetShortPathName", CharSet = CharSet.Auto)]
		public static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)]string longPath,
			[MarshalAs(UnmanagedType.LPTStr)]StringBuilder shortPath, int shortPathLength);

		#endregion

		#endregion

		#region Helper methods

		/// <summary>
		/// Retrieves volume name for specified path
		/// </summary>
		/// <param name="path">
		/// The path for volume.
		/// </param>
		/// <returns>
		/// String object containing name of volume
		/// </returns>
		public static string GetVolumeName(string path)
		{
			// 256 characters is far more than a volume label can hold, so the label is never cut
			// short.
			StringBuilder volumeName = new StringBuilder(256);

			// Scratch variable for the out values that are not used.
			int temp;
			// GetVolumeInformation expects the root of a volume with a trailing backslash, such as
			// "C:\\". A path to a folder below the root does not name a volume. The serial number,
			// maximum component length and file system flags are not needed, so all three go into
			// one scratch variable. The file system name is not requested, which is why its buffer
			// is null and its size is 0.
			GetVolumeInformation(path, volumeName, volumeName.Capacity, out temp, out temp, out temp, null, 0);

			// A volume without a label gives an empty string.
			return volumeName.ToString();
		}

		/// <summary>
		/// Returns true and the long form of each part of the path, or false with longPath set to
		/// null.
		/// </summary>
		public static bool GetLongPath(string shortPath, out string longPath)
		{
			// An out parameter has to be set before any return, so the false branches leave null
			// here.
			longPath = null;

			// MAX_PATH characters; longer results are caught by the size check below.
			StringBuilder lPath = new StringBuilder(260);
			// The capacity is passed as the buffer length, so the API never writes past the
			// StringBuilder.
			int result = GetLongPathName(shortPath, lPath, lPath.Capacity);
			// A zero result means the call failed, for example because the file does not exist,
			// since the long name is read from the file system. A result larger than the buffer is
			// the size needed including the terminator, which means the path did not fit. For
			// example, a 300-character long path returns 301, so this returns false rather than a
			// cut-off path. A path of up to 259 characters returns its own length and passes the
			// check.
			if((result == 0) || (result > lPath.Capacity))
				return false;

			// Reached only when the whole path fit, so the string is complete.
			longPath = lPath.ToString();
			return true;
		}

		/// <summary>
		/// Returns true and the 8.3 form of the path, or false with shortPath set to null.
		/// </summary>
		public static bool GetShortPath(string longPath, out string shortPath)
		{
			// Set first so that every false return leaves null in the out parameter.
			shortPath = null;

			// MAX_PATH characters, the same size as the buffer in GetLongPath.
			StringBuilder sPath = new StringBuilder(260);
			// Like GetLongPathName, this reads the file system, so a path that does not exist
			// gives zero.
			int result = GetShortPathName(longPath, sPath, sPath.Capacity);
			// Zero means failure. A value over the capacity is the size needed, including the
			// terminator, for a result that did not fit. Either way the method returns false
			// instead of a partial path.
			if((result == 0) || (result > sPath.Capacity))
				return false;

			// A short path of 260 or more characters never gets here, so the string is complete.
			shortPath = sPath.ToString();
			return true;
		}
		#endregion

		#region Delegates

		#region CopyProgressRoutine
		/// <summary>
		/// An application-defined callback function used with the
		/// CopyFileEx function. It is called when another portion
		/// of the data file has been copied.
		/// </summary>
		/// <param name="TotalFileSize">
		/// The total size of the source file, in bytes
		/// </param>
		/// <param name="TotalBytesTransferred">
		/// The total number of bytes transferred from the source file to the destination file since the copy operation began
		/// </param>
		/// <param name="StreamSize">
		/// The total size of the current file stream, in bytes
		/// </param>
		/// <param name="StreamBytesTransferred">
		/// The total number of bytes in the current file stream that have been transferred from the source file to the destination file since the copy operation began.
		/// </param>
		/// <param name="dwStreamNumber">
		/// The current stream. This is always 1 when a file is being copied.
		/// </param>
		/// <param name="dwCallbackReason">
		/// The reason that CopyProgressRoutine was called. This is 
		/// one of the following values
		/// </param>
		/// <param name="hSourceFile">
		/// Handle to the source file
		/// </param>
		/// <param name="hDestinationFile">
		/// Handle to the destination file
		/// </param>
		/// <param name="lpData">
		/// Argument passed to CopyFileEx
		/// </param>
		/// <returns>
		/// Returns one of the following values
		/// 
		/// PROGRESS_* 
		/// </returns>

		public delegate uint CopyProgressRoutine(
			long TotalFileSize,
			long TotalBytesTransferred,
			long StreamSize,
			long StreamBytesTransferred,
			uint dwStreamNumber,
			uint dwCallbackReason,
			IntPtr hSourceFile,
			IntPtr hDestinationFile,
			IntPtr lpData
			);

		#endregion
		#endregion
	}
}
