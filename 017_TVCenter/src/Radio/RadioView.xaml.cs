/*
 * Code-behind for the radio view, which drives one ChannelMediaPlayerContext and a row of
 * quick-access preset slots. Setting the context rewires change handlers and makes the context's
 * TransportControlModel the DataContext. On Loaded the view takes keyboard focus, registers key
 * bindings to transport and channel commands, rebuilds the presets from settings, marks the one
 * matching the current source and starts the player. The mouse wheel and middle button reach
 * volume and mute through the transport model, Return toggles a channel selector window, and
 * preset clicks either tune a channel or, with Ctrl held, store the current one and save all
 * presets.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.TV.Channels;
using WELTETIX.Translation;
using WELTETIX.WPFCore;
using WELTETIX.WPFCoreMedia;
using KeyGesture = WELTETIX.WPFCore.KeyGesture;
using Window = System.Windows.Window;

namespace TvApp.Radio
{
	/// <summary>
	/// RadioView shows a single radio channel.
	/// </summary>
	public partial class RadioView : UserControl
	{
		/// <summary>
		/// Configuration setting that stores the contents of the quick-access
		/// preset channel buttons.
		/// </summary>
		private const string c_Presets = "_ChannelPresets";

		/// <summary>
		/// When the value changes, OnMediaPlayerContextChanged moves the event subscriptions from
		/// the old context to the new one.
		/// </summary>
		public static readonly DependencyProperty MediaPlayerContextProperty =
			DependencyProperty.Register("MediaPlayerContext",
										typeof(ChannelMediaPlayerContext),
										typeof(RadioView),
										new UIPropertyMetadata(null, new PropertyChangedCallback(OnMediaPlayerContextChanged)));

		public RadioView()
		{
			InitializeComponent();

			// CanSelectChannel always allows the command, and OnLoaded maps the Return key to it.
			CommandBindings.Add(new CommandBinding(CmdSelectChannel, SelectChannel, CanSelectChannel));

			Loaded += new RoutedEventHandler(OnLoaded);
			Unloaded += new RoutedEventHandler(OnUnloaded);
		}

		public ChannelMediaPlayerContext ChannelMediaPlayerContext
		{
			get { return (ChannelMediaPlayerContext)GetValue(MediaPlayerContextProperty); }
			set { SetValue(MediaPlayerContextProperty, value); }
		}

		/// <summary>
		/// OnPresetButtonClick reads the clicked button's DataContext as one of these items.
		/// RestorePresetItems refills the collection on each Loaded.
		/// </summary>
		public ObservableCollection<PresetItem> PresetItems
		{
			get { return m_PresetItems; }
		}

		ObservableCollection<PresetItem> m_PresetItems = new ObservableCollection<PresetItem>();

		public static RoutedCommand CmdSelectChannel = new RoutedCommand();

		public void CanSelectChannel(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Toggles the selector. The view inside an open window is reused; otherwise a new one is
		/// created, centred over the owning window and subscribed to Selected. Any exception is
		/// logged through PTrace and swallowed.
		/// </summary>
		public void SelectChannel(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				ChannelSelectorView view = (m_ChannelSelectorWindow == null ? null : m_ChannelSelectorWindow.Content as ChannelSelectorView);
				if (view == null)
				{
					view = new ChannelSelectorView(ChannelMediaPlayerContext);
					view.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
					view.Selected += OnChannelSelected;
				}

				Window owner = Window.GetWindow(this);

				// The player and placement target are refreshed on every call, including for a
				// reused view.
				view.MediaPlayer = ChannelMediaPlayerContext.MediaPlayer;
				view.PlacementTarget = owner;

				// With no window open, a new non-modal owned window is shown. A second invocation
				// closes the open window instead of opening another, and
				// OnChannelSelectorWindowClosed then clears the field.
				if (m_ChannelSelectorWindow == null)
				{
					m_ChannelSelectorWindow = new ChannelSelectorWindow(ChannelMediaPlayerContext.Id);
					m_ChannelSelectorWindow.Content = view;
					m_ChannelSelectorWindow.Closed += new EventHandler(OnChannelSelectorWindowClosed);
					m_ChannelSelectorWindow.Owner = owner;
					m_ChannelSelectorWindow.Show();
				}
				else
				{
					m_ChannelSelectorWindow.Close();
				}
			}

			catch (Exception ex)
			{
				PTrace.DERR(ex.ToString());
			}
		}

		/// <summary>
		/// Non-null only while a selector window is open; OnChannelSelectorWindowClosed resets it.
		/// </summary>
		ChannelSelectorWindow m_ChannelSelectorWindow;

		/// <summary>
		/// Only unmodified wheel turns are handled: a negative Delta, such as -120, steps the
		/// volume down and a positive one steps it up. e.Handled takes what the transport model
		/// reported, and with any modifier held the event is left alone.
		/// </summary>
		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			if (Keyboard.Modifiers == ModifierKeys.None)
			{
				RoutedCommand cmd = (e.Delta < 0 ? TransportControlModel.CmdVolumeDown
												 : TransportControlModel.CmdVolumeUp);
				bool handled;

				if (ChannelMediaPlayerContext.TransportControlModel.CanExecuteCommand(cmd, null, out handled))
				{
					ChannelMediaPlayerContext.TransportControlModel.ExecuteCommand(cmd, null, ref handled);
				}

				e.Handled = handled;
			}
		}

		/// <summary>
		/// A middle-button press toggles mute through the transport model; every other button goes
		/// to the base handler.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Middle && e.MiddleButton == MouseButtonState.Pressed)
			{
				RoutedCommand cmd = TransportControlModel.CmdToggleMute;
				bool handled;

				if (ChannelMediaPlayerContext.TransportControlModel.CanExecuteCommand(cmd, null, out handled))
				{
					ChannelMediaPlayerContext.TransportControlModel.ExecuteCommand(cmd, null, ref handled);
				}
				
				e.Handled = handled;
			}
			else
			{
				base.OnMouseDown(e);
			}
		}

		/// <summary>
		/// The view detaches from the old context before attaching to the new one, so it listens to
		/// at most one context and a replaced context no longer updates presets or tooltips.
		/// </summary>
		private static void OnMediaPlayerContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RadioView view = (RadioView)d;

			// Unregister property change event handler

			MediaPlayerContext oldMediaPlayerContext = e.OldValue as MediaPlayerContext;
			if (oldMediaPlayerContext != null)
			{
				oldMediaPlayerContext.PropertyChanged -= view.OnMediaPlayerContextPropertyChanged;

				oldMediaPlayerContext.TransportControlModel.PropertyChanged -= view.OnTransportControlModelPropertyChanged;
			}

			// Set DataContext to new transport control model

			MediaPlayerContext newMediaPlayerContext = e.NewValue as MediaPlayerContext;
			// Bindings in the view resolve against the transport control model, not the context
			// itself; a null context clears the DataContext.
			view.DataContext = (newMediaPlayerContext != null ? newMediaPlayerContext.TransportControlModel : null);

			// Register property change event handler

			if (newMediaPlayerContext != null)
			{
				newMediaPlayerContext.PropertyChanged += view.OnMediaPlayerContextPropertyChanged;

				newMediaPlayerContext.TransportControlModel.PropertyChanged += view.OnTransportControlModelPropertyChanged;
			}
		}

		private void OnMediaPlayerContextPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// A source change may land on or leave a preset channel, so the selection marks are
			// recomputed.
			if (e.PropertyName == "CurrentSource")
			{
				UpdatePresetItemsIsSelected();
			}
		}

		private void OnTransportControlModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only these two properties matter, and all others return before any thread
			// marshalling.
			if ((e.PropertyName != "IsRecording") && (e.PropertyName != "IsTimeshift"))
			{
				return;
			}

			// The event may arrive on a non-UI thread, so the handler re-posts itself to the
			// dispatcher with the same arguments and continues there.
			if (!CheckAccess())
			{
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
									   new PropertyChangedEventHandler(OnTransportControlModelPropertyChanged),
									   sender, e);
				return;
			}

			if (e.PropertyName == "IsRecording")
			{
				bool isRecording = (DataContext as AppTransportControlModel).IsRecording;

				// The record button's tooltip switches between the edit text and the start text
				// according to the recording state.
				m_ButtonRecord.ToolTip = Translator.Global.Localize(isRecording ? "ToolTip.Record.Edit"
																				 : "ToolTip.Record.Start");
			}
			else if (e.PropertyName == "IsTimeshift")
			{
				bool isTimeshift = (DataContext as AppTransportControlModel).IsTimeshift;

				// Leaving timeshift gives keyboard focus back to the view, because its input
				// bindings fire only while focus is within it.
				if (!isTimeshift)
				{
					Keyboard.Focus(this);
				}
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The InputBindings below fire only while this control or a child has keyboard focus,
			// so focus is requested first.
			Focusable = true;
			Keyboard.Focus(this);

			InputBindingCollection bindings = InputBindings;
			bindings.Add(new InputBinding(TransportControlModel.CmdTogglePlayPause,
										  new KeyGesture(Key.Space)));
			bindings.Add(new InputBinding(TransportControlModel.CmdTogglePlayPause,
										  new KeyGesture(Key.MediaPlayPause)));
			bindings.Add(new InputBinding(TransportControlModel.CmdStop,
										  new KeyGesture(Key.Space, ModifierKeys.Alt)));
			bindings.Add(new InputBinding(TransportControlModel.CmdStop,
										  new KeyGesture(Key.MediaStop)));
			// Next (Page Down) steps backward and Prior (Page Up) steps forward.
			bindings.Add(new InputBinding(TransportControlModel.CmdStepBackward,
										  new KeyGesture(Key.Next)));
			bindings.Add(new InputBinding(TransportControlModel.CmdStepForward,
										  new KeyGesture(Key.Prior)));
			bindings.Add(new InputBinding(TransportControlModel.CmdJumpToStart,
										  new KeyGesture(Key.Home)));
			bindings.Add(new InputBinding(TransportControlModel.CmdJumpToEnd,
										  new KeyGesture(Key.End)));

			// Up, Left and Previous Track select the previous channel, Down, Right and Next Track
			// the next one, and L returns to the last channel.
			bindings.Add(new InputBinding(AppTransportControlModel.CmdSetPreviousChannel,
										  new KeyGesture(Key.Up)));
			bindings.Add(new InputBinding(AppTransportControlModel.CmdSetPreviousChannel,
										  new KeyGesture(Key.Left)));
			bindings.Add(new InputBinding(AppTransportControlModel.CmdSetPreviousChannel,
										  new KeyGesture(Key.MediaPreviousTrack)));
			bindings.Add(new InputBinding(AppTransportControlModel.CmdSetNextChannel,
										  new KeyGesture(Key.Down)));
			bindings.Add(new InputBinding(AppTransportControlModel.CmdSetNextChannel,
										  new KeyGesture(Key.Right)));
			bindings.Add(new InputBinding(AppTransportControlModel.CmdSetNextChannel,
										  new KeyGesture(Key.MediaNextTrack)));
			bindings.Add(new InputBinding(AppTransportControlModel.CmdSetLastChannel,
										  new KeyGesture(Key.L)));
			bindings.Add(new InputBinding(TransportControlModel.CmdVolumeDown,
										  new KeyGesture(Key.OemMinus)));
			bindings.Add(new InputBinding(TransportControlModel.CmdVolumeDown,
										  new KeyGesture(Key.Subtract)));
			bindings.Add(new InputBinding(TransportControlModel.CmdVolumeUp,
										  new KeyGesture(Key.OemPlus)));
			bindings.Add(new InputBinding(TransportControlModel.CmdVolumeUp,
										  new KeyGesture(Key.Add)));
			bindings.Add(new InputBinding(TransportControlModel.CmdToggleMute,
										  new KeyGesture(Key.M)));
			bindings.Add(new InputBinding(TransportControlModel.CmdIterateAudio,
										  new KeyGesture(Key.A, ModifierKeys.Alt)));
			bindings.Add(new InputBinding(CmdSelectChannel,
										  new KeyGesture(Key.Return)));

			bindings.Add(new InputBinding(AppTransportControlModel.CmdRecord,
										  new KeyGesture(Key.C)));
			bindings.Add(new InputBinding(AppTransportControlModel.CmdStopRecord,
										  new KeyGesture(Key.S)));
			// Presets must be rebuilt before their selection is marked, because
			// UpdatePresetItemsIsSelected only walks items that already exist.
			RestorePresetItems();
			UpdatePresetItemsIsSelected();

			MediaPlayerContext context = ChannelMediaPlayerContext;

			// Playback starts only when a context with a player is present.
			if (context != null && context.MediaPlayer != null)
			{
				context.MediaPlayer.Run();
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Unsubscribes, detaches the selector view from the window and drops the reference, so the
		/// next SelectChannel builds a fresh window and view.
		/// </summary>
		private void OnChannelSelectorWindowClosed(object sender, EventArgs e)
		{
			m_ChannelSelectorWindow.Closed -= OnChannelSelectorWindowClosed;

			if (m_ChannelSelectorWindow.Content != null)
			{
				m_ChannelSelectorWindow.Content = null;
			}

			m_ChannelSelectorWindow = null;
		}

		/// <summary>
		/// Tunes the player to the channel picked in the selector, then closes the window when it
		/// is set to AutoClose.
		/// </summary>
		private void OnChannelSelected(object sender, EventArgs e)
		{
			if (ChannelMediaPlayerContext.MediaPlayer != null)
			{
				ChannelMediaPlayerContext.MediaPlayer.Source = ((ChannelSelectorView)sender).CurrentChannel;
			}

			if (m_ChannelSelectorWindow != null && m_ChannelSelectorWindow.AutoClose)
			{
				m_ChannelSelectorWindow.Close();
			}
		}

		// Reload preset items from settings
		private void RestorePresetItems()
		{
			// index is the 1-based label of the next slot and carries across both branches, so the
			// final loop pads the list to six slots. With no settings service, all six slots are
			// empty.
			int index = 1;

			m_PresetItems.Clear();

			ISettings settings = PublicInterface.Get<ISettings>();

			if (settings != null)
			{
				// The key joins the context Id with c_Presets, so each player context keeps its
				// own presets.
				string settingsString = settings.Get(ChannelMediaPlayerContext.Id + c_Presets, null);

				if (!String.IsNullOrEmpty(settingsString))
				{
					// Entries are separated by spaces, and "#" marks an empty slot. For example,
					// "A # B" gives slot 1 = A, slot 2 empty and slot 3 = B, and the padding loop
					// then adds empty slots 4 to 6. More than six entries are all kept.
					string[] strings = settingsString.Split(' ');

					foreach (string s in strings)
					{
						IChannelBase channel = (s == "#" ? null
														 : AppChannel.GetChannelFromSettingsString(
															App.Current.TvContext.Configuration,
															ChannelMediaPlayerContext.CurrentChannelList, s));

						m_PresetItems.Add(new PresetItem(index.ToString(), channel));

						++index;
					}
				}
				else
				{
					// No saved presets. Fill with the first six radio channels.

					AllChannelsList radioChannels = new AllChannelsList(
					App.Current.TvContext.ChannelManager, ChannelType.TYPE_RADIO);

					// Takes up to six radio channels. With only four, slots 1 to 4 are filled and
					// saved, and slots 5 and 6 are added empty after RememberPresetItems runs, so
					// the saved string holds four entries.
					for (; (index <= 6 && radioChannels.Count >= index); ++index)
					{
						m_PresetItems.Add(new PresetItem(index.ToString(), radioChannels[index - 1]));
					}

					RememberPresetItems();
				}
			}

			while (index <= 6)
			{
				m_PresetItems.Add(new PresetItem(index.ToString(), null));
				++index;
			}
		}

		private void RememberPresetItems()
		{
			ISettings settings = PublicInterface.Get<ISettings>();

			if (settings == null)
			{
				return;
			}

			StringBuilder sb = new StringBuilder();

			// An empty list saves nothing, which leaves any stored value in place.
			if (m_PresetItems.Count == 0)
			{
				return;
			}

			// Writes the format RestorePresetItems reads: each slot becomes its channel's settings
			// string or "#", separated by spaces, with the trailing space trimmed before storing
			// under the per-context key.
			foreach (PresetItem item in m_PresetItems)
			{
				if (item.Channel != null)
				{
					sb.Append(AppChannel.GetSettingsStringFromChannel(item.Channel));
				}
				else
				{
					sb.Append("#");
				}

				sb.Append(" ");
			}

			settings.Set(ChannelMediaPlayerContext.Id + c_Presets,
								   sb.ToString().Trim(), SettingsType.LocalMachine);
		}

		// Check whether the current source matches one of the preset entries
		// Updates IsSelected property of PresetItem accordingly.
		private void UpdatePresetItemsIsSelected()
		{
			// A source that is not an IChannelBase clears all marks.
			IChannelBase channel = ChannelMediaPlayerContext.CurrentSource as IChannelBase;

			if (channel != null)
			{
				// Matching compares channel Ids, so every preset holding the current channel is
				// marked and all others are cleared.
				int id = channel.Id;

				foreach (PresetItem item in m_PresetItems)
				{
					item.IsSelected = (item.Channel != null && item.Channel.Id == id);
				}
			}
			else
			{
				foreach (PresetItem item in m_PresetItems)
				{
					item.IsSelected = false;
				}
			}
		}

		private void OnPresetButtonClick(object sender, RoutedEventArgs e)
		{
			PresetItem item = ((Button)sender).DataContext as PresetItem;

			if (item != null)
			{
				// Ctrl+click stores the playing source in this slot and saves all presets; a
				// source that is not an IChannelBase leaves the slot empty. IsSelected is set
				// directly because the stored channel is the one playing.
				if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
				{
					item.Channel = ChannelMediaPlayerContext.MediaPlayer.Source as IChannelBase;
					item.IsSelected = true;

					RememberPresetItems();
				}
				else
				{
					// A plain click on an empty slot does nothing. Otherwise the preset channel is
					// looked up in the current channel list before becoming the source.
					if (item.Channel != null)
					{
						ChannelMediaPlayerContext.MediaPlayer.Source =
							AppChannel.GetChannelInChannelList(
								item.Channel, ChannelMediaPlayerContext.CurrentChannelList);
					}
				}
			}
		}

		private void TemplateButton_Click(object sender, RoutedEventArgs e)
		{
		}
	}
}
