/*
 * Gives the string-to-object observable dictionary a concrete, parameterless type for settings.
 */
using WELTETIX.Misc.Util;

namespace WELTETIX.WPFCore
{
	public class SettingsDictionary : ObservableDictionary<string, object>
	{
		public SettingsDictionary() {
		}
	}
}
