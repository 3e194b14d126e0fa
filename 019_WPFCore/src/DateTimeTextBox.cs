/*
 * Reuses IntTextBoxBase's integer editing unchanged and adds only a default style key, so a theme
 * can give this type its own template.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELTETIX.WPFCore
{
    public class DateTimeTextBox : IntTextBoxBase
    {
        static DateTimeTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimeTextBox), new FrameworkPropertyMetadata(typeof(DateTimeTextBox)));
        }

        public DateTimeTextBox()
        {
        }
    }
}
