using System.Collections;
using System.ComponentModel;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Channels;

namespace TvApp
{
/// <summary>
/// ListViewCustomSorter for sorting in ListView-style.
/// </summary>
public abstract class ListViewCustomSorter : SortDescriptionCollection, IComparer
{
	/// <summary>
	/// Returns a value indicating which channel ist the lower.
	/// </summary>
	public abstract int Compare(object item1, object item2);
}

/// <summary>
/// Sorter for channels.
/// </summary>
public class ChannelSorter : ListViewCustomSorter
{
	/// <summary>
	/// Returns a value indicating which channel ist the lower.
	/// </summary>
	public override int Compare(object item1, object item2)
	{
		// Both items must implement IChannelBase, since any other item becomes null here.
		IChannelBase i1 = item1 as IChannelBase;
		IChannelBase i2 = item2 as IChannelBase;
		// Channels are ordered by DisplayName through DigitStringCompare.
		return DigitStringCompare.CompareStrings(i1.DisplayName, i2.DisplayName);
	}
}
}
