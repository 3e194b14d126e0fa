/*
 * Borderless, transparent window that sizes to its content and cannot be resized. It stays out of
 * the taskbar, can be dragged by its body, and turns Alt+F4 into closing its owner instead of
 * itself.
 */
using System.Windows;
using System.Windows.Input;

namespace TvApp
{
	public class TransportControlWindow : Window
	{
		static TransportControlWindow()
		{
		}

		public TransportControlWindow()
		{
			ResizeMode = ResizeMode.NoResize;
			SizeToContent = SizeToContent.WidthAndHeight;
			Name = "TransportControlWindow";

			ShowInTaskbar = false;
			AllowsTransparency = true;
			WindowStyle = WindowStyle.None;
			Background = null;
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			DragMove();
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Alt+F4 arrives as a system key, hence SystemKey; marking it handled suppresses the
			// default close of this window.
			if (e.SystemKey == Key.F4 && e.KeyboardDevice.Modifiers == ModifierKeys.Alt)
			{
				e.Handled = true;

				if (Owner != null)
					Owner.Close();
			}
			else
				base.OnPreviewKeyDown(e);
		}
	}
}
