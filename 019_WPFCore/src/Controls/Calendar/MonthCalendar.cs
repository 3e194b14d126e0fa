/*
 * A ListBox whose default style is looked up under its own type, and whose generated item
 * containers are MonthCalendarItem instances instead of plain ListBoxItems.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace WELTETIX.WPFCore.Controls.Calendar
{
	public class MonthCalendar : ListBox
	{
		#region Construction and Destruction

		static MonthCalendar()
		{
			// Points the default style key at this type, so a theme style keyed to MonthCalendar
			// applies instead of the ListBox one.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendar), new FrameworkPropertyMetadata(typeof(MonthCalendar)));
        }

        #endregion //Construction and Destruction

        #region Overrides

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are MonthCalendarItem are used directly. Any other item gets a
            // container from GetContainerForItemOverride.
            return item is MonthCalendarItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MonthCalendarItem();
        }

        #endregion //Overrides
    }
}
