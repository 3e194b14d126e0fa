/*
 * Static string constant naming the DRM storage subtype.
 */
namespace WELTETIX.BaseMedia
{
	public class StorageSubtypes
	{
		public StorageSubtypes()
		{
		}

        public static readonly string WM_DRM = "WMDRM-ND";
	}
}
