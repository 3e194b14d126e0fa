/*
 * Settings page that binds six time-span pickers two-way to SettingsBag properties, each with its
 * own minimum and maximum. It also fills the shutdown combo box with localized ShutdownType
 * values. The combo box is rebuilt on every culture change and then reselects the stored shutdown
 * type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Tasks;
using WELTETIX.Translation;

namespace TvApp
{
	[SettingsPageInfo(Name = "Settings.Recording", MinWidth = 400, MinHeight = 500, ImagePackURI = "pack://application:,,,/Images/SettingsRecording.png")]
	public partial class SettingsPageRecording : UserControl
	{
		public SettingsPageRecording(ISettingsNavigation settingsNavigation)
		{
			InitializeComponent();

			Translator.Global.CultureChanged += OnLocalize;
			OnLocalize(Translator.Global.CurrentCulture);

			SettingsBag settings = App.Current.SettingsBag;

			SetBinding_TimeSpan(settings, "RecordingTaskDuration", m_TimeSpanPickerDuration, SettingsBag.RecordingTaskDurationMin, SettingsBag.RecordingTaskDurationMax);
			SetBinding_TimeSpan(settings, "RecordingTaskStartOffset", m_TimeSpanPickerStartOffset, TimeSpan.Zero, SettingsBag.RecordingTaskOffsetMax);
			SetBinding_TimeSpan(settings, "RecordingTaskEndOffset", m_TimeSpanPickerEndOffset, TimeSpan.Zero, SettingsBag.RecordingTaskOffsetMax);

			SetBinding_TimeSpan(settings, "TimeshiftMaxDuration", m_TimeSpanPickerTimeshiftDuration, SettingsBag.TimeshiftMaxDurationMin, SettingsBag.TimeshiftMaxDurationMax);

			// Skip Time
			SetBinding_TimeSpan(settings, "StepBackwardTimeSpan", m_TimeSpanPickerSkipTimeBackward, TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(59));
			SetBinding_TimeSpan(settings, "StepForwardTimeSpan", m_TimeSpanPickerSkipTimeForward, TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(59));
		}

		private void OnLocalize(CultureInfo culture)
		{
			// A new list gives entries in the current culture; the selection is set again because
			// the replaced items drop the old one.
			m_ComboBoxTaskShutdown.ItemsSource = LocalizedEnumList<ShutdownType>.Create();
			m_ComboBoxTaskShutdown.SelectedValue = App.Current.SettingsBag.RecordingTaskShutdownType;
		}

		private Binding SetBinding_TimeSpan(object source, string path, TimeSpanPicker picker, TimeSpan minDuration, TimeSpan maxDuration)
		{
			// The path is a plain string naming a SettingsBag property, so a misspelled name
			// leaves the picker unbound without a compile error.
			Binding binding = new Binding(path);
			binding.Source = source;
			binding.Mode = BindingMode.TwoWay;

			// The range is enforced by the picker itself, not by the binding.
			picker.MinTimeSpan = minDuration;
			picker.MaxTimeSpan = maxDuration;
			picker.SetBinding(TimeSpanPicker.TimeSpanProperty, binding);

			return binding;
		}
	}
}
