/*
 * Extra media player settings and read-only signal readings, exposed with property-change
 * notification for binding: resolution, interlacing, letterbox, DXVA, audio output and S/PDIF.
 */
using WELTETIX.Misc.Media;

namespace TvApp
{
	public interface IMediaPlayerExt : System.ComponentModel.INotifyPropertyChanged
	{
		int SignalStrength { get; }
		int SignalQuality { get; }
		DVResolution Resolution { get; set; }
		Interlace Interlacing { get; set; }
		bool LetterBox { get; set; }
		bool PreferDXVA { get; set; }
		string[] AudioOutputs { get; }
		string AudioOutput { get; set; }
		bool PreferSPDIF { get; set; }
	}
}
