/*
 * A popup that lets the user switch between the application's windows. When loaded, it checks
 * which kind of window hosts it, shows or hides the second ring and the TV-only controls, and
 * disables the button for the window already open. Template parts are fetched in OnApplyTemplate,
 * and any part the template lacks stays null and is skipped. While loaded, it listens to the
 * global MasterControl and shows or collapses the second and third TV buttons whenever MaxTvCount
 * changes. When opening, it places the popup at the control's own screen position.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;
using Window = System.Windows.Window;

namespace TvApp
{
	public class MasterControlPopup : PopupContentControl
	{
		static MasterControlPopup()
		{
			// Makes WPF look up a style keyed by this type, and that style supplies the template
			// containing the PART_ elements.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MasterControlPopup), new FrameworkPropertyMetadata(typeof(MasterControlPopup)));
		}

		public MasterControlPopup()
			: base()
		{
			// Loaded and Unloaded pair up so the handler on the global MasterControl is attached
			// only while the control sits in a visual tree.
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		#region SecondRingVisibility
		public static readonly DependencyProperty SecondRingVisibilityProperty =
			DependencyProperty.Register("SecondRingVisibility", typeof(Visibility), typeof(MasterControlPopup), new UIPropertyMetadata(Visibility.Collapsed));

		public Visibility SecondRingVisibility
		{
			set { SetValue(SecondRingVisibilityProperty, value); }
			get { return (Visibility)GetValue(SecondRingVisibilityProperty); } 
		}
		#endregion

		#region TvOnlyControlsVisibility
		public static readonly DependencyProperty TvOnlyControlsVisibilityProperty =
			DependencyProperty.Register("TvOnlyControlsVisibility", typeof(Visibility), typeof(MasterControlPopup), new UIPropertyMetadata(Visibility.Collapsed));

		public Visibility TvOnlyControlsVisibility
		{
			set { SetValue(TvOnlyControlsVisibilityProperty, value); }
			get { return (Visibility)GetValue(TvOnlyControlsVisibilityProperty); }
		}
		#endregion

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			m_Tv1 = GetTemplateChild("PART_Tv1") as ButtonBase;
			m_Tv2 = GetTemplateChild("PART_Tv2") as ButtonBase;
			m_Tv3 = GetTemplateChild("PART_Tv3") as ButtonBase;
			m_Radio = GetTemplateChild("PART_Radio") as ButtonBase;
			m_Gallery = GetTemplateChild("PART_Gallery") as ButtonBase;
			m_Settings = GetTemplateChild("PART_Settings") as ButtonBase;
			m_RecordingTasks = GetTemplateChild("PART_RecordingTasks") as ButtonBase;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Window window = Window.GetWindow(this);

			SecondRingVisibility = (window is TvWindow || window is Radio.RadioWindow) ? Visibility.Visible : Visibility.Collapsed;
			// Hidden rather than Collapsed keeps the TV-only controls' layout space in a radio
			// window, and every other window shows them.
			TvOnlyControlsVisibility = (window is Radio.RadioWindow) ? Visibility.Hidden : Visibility.Visible;

			if (window is TvWindow)
			{
				MediaPlayerContext context = ((TvWindow)window).ChannelMediaPlayerContext;
				if (context != null)
				{
					// Each TV slot ID combines the context type with slot number 1 to 3, and only
					// the first slot that matches is disabled.
					if (m_Tv1 != null && MasterControl.CreateID(context.MediaPlayerContextType, 1) == context.Id)
					{
						m_Tv1.IsEnabled = false;
					}
					else if (m_Tv2 != null && MasterControl.CreateID(context.MediaPlayerContextType, 2) == context.Id)
					{
						m_Tv2.IsEnabled = false;
					}
					else if (m_Tv3 != null && MasterControl.CreateID(context.MediaPlayerContextType, 3) == context.Id)
					{
						m_Tv3.IsEnabled = false;
					}
				}
			}
			else if (window is Radio.RadioWindow)
			{
				if (m_Radio != null)
				{
					m_Radio.IsEnabled = false;
				}
			}
			else if (window is Gallery.GalleryWindow)
			{
				if (m_Gallery != null)
				{
					m_Gallery.IsEnabled = false;
				}
			}
			else if (window is SettingsWindow)
			{
				if (m_Settings != null)
				{
					m_Settings.IsEnabled = false;
				}
			}
			else if (window is RecordingTasksWindow)
			{
				if (m_RecordingTasks != null)
				{
					m_RecordingTasks.IsEnabled = false;
				}
			}

			UpdateTvControls();

			MasterControl.Global.PropertyChanged += OnMasterControlPropertyChanged;
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			MasterControl.Global.PropertyChanged -= OnMasterControlPropertyChanged;
		}

		protected override void WillOpenPopup()
		{
			Popup popup = Popup;
			if (popup != null)
			{
				popup.Placement = PlacementMode.Absolute;

				// PointToScreen returns device pixels, which are converted through this visual's
				// presentation source before being used as the popup's absolute offsets.
				Point point = PointToScreen(new Point(0, 0));
				point = VisualObjectAlign.ConvertFromDevicePixels(PresentationSource.FromVisual(this), point);
				popup.HorizontalOffset = point.X + PopupHorizontalOffset;
				popup.VerticalOffset = point.Y + PopupVerticalOffset;
			}
		}

		private void OnMasterControlPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{ 
			if (e.PropertyName == "MaxTvCount")
			{
				UpdateTvControls();
			}
		}

		private void UpdateTvControls()
		{
			// PropertyChanged can arrive on a thread other than the control's, so the work is
			// re-posted to the dispatcher and this call returns.
			if (!CheckAccess())
        	{
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandlerT(() =>
                    {
						UpdateTvControls();
                    }));
				return;
        	}

			int maxTvCount = MasterControl.Global.MaxTvCount;

			if (m_Tv2 != null)
			{
				// For example, with MaxTvCount 2, Tv2 is shown and Tv3 is collapsed; Tv1's
				// visibility is never changed here.
				m_Tv2.Visibility = (maxTvCount >= 2) ? Visibility.Visible : Visibility.Collapsed;
			}
			if (m_Tv3 != null)
			{
				m_Tv3.Visibility = (maxTvCount >= 3) ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		/// These stay null when the template has no matching part, and every use checks for null
		/// first.
		/// </summary>
		private ButtonBase m_Tv1;
		private ButtonBase m_Tv2;
		private ButtonBase m_Tv3;
		private ButtonBase m_Radio;
		private ButtonBase m_Gallery;
		private ButtonBase m_Settings;
		private ButtonBase m_RecordingTasks;
	}
}
