/*
 * A ListBoxItem with its own default style key that swallows its right mouse button press.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WELTETIX.WPFCore.Controls.Calendar
{
	public class MonthCalendarItem : ListBoxItem
	{
		#region Construction and Destruction

		static MonthCalendarItem()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarItem), new FrameworkPropertyMetadata(typeof(MonthCalendarItem)));
		}

		#endregion //Construction and Destruction

		#region Overrides

        /// <summary>
        /// The empty body does not call the base, so ListBoxItem's own right-button handling never
        /// runs for these items.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
        }

		#endregion //Overrides
	}
}
