/*
 * Code-behind for the parental control enable view; the constructor only loads the view's markup.
 */
namespace TvApp
{
    using System.Windows;
    using System.Windows.Controls;
    using WELTETIX.WPFCore;

    /// <summary>
    /// Interaction logic for ViewParentalControlEnable.xaml
    /// </summary>
    public partial class ViewParentalControlEnable : UserControl
    {
        public ViewParentalControlEnable()
        {
            this.InitializeComponent();
        }
    }
}
