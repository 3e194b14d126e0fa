/*
 * Button subclass that adds a bindable Boolean IsIndicatorEnabled dependency property, false by
 * default, so styles, templates and bindings can set or read it on each button.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TvApp.Radio
{
	public class PresetButton : Button
	{
		public static readonly DependencyProperty IsIndicatorEnabledProperty =
			DependencyProperty.Register("IsIndicatorEnabled",
										typeof(Boolean),
										typeof(PresetButton),
										new UIPropertyMetadata(false));

		public bool IsIndicatorEnabled
		{
			get { return (bool)GetValue(IsIndicatorEnabledProperty); }
			set { SetValue(IsIndicatorEnabledProperty, value); }
		}
	}
}
