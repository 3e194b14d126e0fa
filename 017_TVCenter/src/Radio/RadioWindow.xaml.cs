/*
 * Player window for the radio view that fixes its size once loaded and offers to stop a running
 * recording on close. After loading, the height is locked to the laid-out height, the width can
 * grow only up to the content's MaxWidth, and the app's command and input bindings are attached.
 * On closing, the window looks up the RadioView child and asks only if its transport model is
 * recording and the stop command can run. The window closes whichever answer is given.
 */
using System.ComponentModel;
using System.Windows;
using WELTETIX.WPFCore;
using WELTETIX.WPFCoreMedia;
using WELTETIX.Translation;
using WELTETIX.TV.Tasks;

namespace TvApp.Radio
{
	public partial class RadioWindow : WPFPlayerWindow
	{
		public RadioWindow()
		{
			InitializeComponent();
		}

		protected override void OnLoaded(object sender, RoutedEventArgs e)
		{
			base.OnLoaded(sender, e);

			// Caption Buttons
			WindowCaption.WindowControlBox.IsMaximizeVisible = false;

			SizeToContent = SizeToContent.Manual;
			MinHeight = MaxHeight = ActualHeight;
			MinWidth = ActualWidth;
			MaxWidth = ((FrameworkElement)Content).MaxWidth;

			App app = App.Current;
			if (app != null)
				app.AttachCommandAndInputBindings(this);
		}

		// Stop recording if user shuts down Radio player.
		protected override void OnClosing(CancelEventArgs e)
		{
			RadioView radioView = VisualTree.FindChild<RadioView>(this);
			if (radioView != null)
			{
				ChannelMediaPlayerContext mediaPlayer = radioView.ChannelMediaPlayerContext;
				if (mediaPlayer != null)
				{
					AppTransportControlModel transportControlModel = mediaPlayer.TransportControlModel as AppTransportControlModel;
					if (transportControlModel != null)
					{
                        if (transportControlModel.IsRecording && AppTransportControlModel.CmdStopRecord.CanExecute(null, this))
						{
							MessageBoxResult result = WELTETIX.WPFCore.MessageBox.Show(
								this,
								Translator.Global.Localize("TV.StopRecording"),
								Translator.Global.Localize("App.Caption"),
								MessageBoxButton.YesNo,
								MessageBoxImage.Question,
								MessageBoxResult.No);
							
							// No is the default button, so the recording keeps running unless the
							// user confirms.
							if (result == MessageBoxResult.Yes)
							    AppTransportControlModel.CmdStopRecord.Execute(null, this);
						}
					}
				}
			}
			base.OnClosing(e);
		}

		/// <summary>
		/// Supply a reference to the MediaPlayer used to configure the overlay window
		/// </summary>
		protected override WELTETIX.WPFCoreMedia.IMediaPlayer MediaPlayer
		{
			get
			{
				RadioView radioView = VisualTree.FindChild<RadioView>(this);
				// Returns null when the visual tree holds no RadioView; a found view's context is
				// read without a null check.
				if (radioView != null)
					return radioView.ChannelMediaPlayerContext.MediaPlayer;

				return null;
			}
		}
	}
}
