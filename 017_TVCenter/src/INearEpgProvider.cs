/*
 * Current and next EPG entries with progress and a far-decode switch, exposed with change
 * notification.
 */
using System.ComponentModel;
using WELTETIX.TV.Epg;

namespace TvApp
{
	public interface INearEpgProvider : INotifyPropertyChanged
	{
		IEpgEntry EpgEntryCurrent { get; }
		IEpgEntry EpgEntryNext { get; }
		double EpgProgress { get; }
		bool EpgDecodeFar { get; set; }
	}
}
