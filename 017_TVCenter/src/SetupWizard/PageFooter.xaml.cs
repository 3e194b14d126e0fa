/*
 * Wizard footer with two routed commands and two text dependency properties, one pair per side.
 * Pages set the texts and bind handlers for the commands, as the channel scan page does for its
 * footer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TvApp
{
    namespace SetupWizard
    {
        /// <summary>
        /// Interaction logic for PageFooter.xaml
        /// </summary>
        public partial class PageFooter : UserControl
        {
            /// <summary>
            /// These are static, so every footer instance raises the same commands, and the hosting
            /// page's command bindings decide what each press does.
            /// </summary>
            public static RoutedCommand CmdHandleLeftButton = new RoutedCommand();
            public static RoutedCommand CmdHandleRightButton = new RoutedCommand();

            /// <summary>
            /// The "Left" and "Right" defaults show until a page assigns text.
            /// </summary>
            public static readonly DependencyProperty TextLeftProperty = DependencyProperty.Register("TextLeft", typeof(string), typeof(PageFooter), new UIPropertyMetadata("Left"));
            public static readonly DependencyProperty TextRightProperty = DependencyProperty.Register("TextRight", typeof(string), typeof(PageFooter), new UIPropertyMetadata("Right"));

            public PageFooter()
            {
                this.InitializeComponent();
            }

            public string TextLeft
            {
                get
                {
                    return (string)this.GetValue(TextLeftProperty);
                }
                set
                {
                    this.SetValue(TextLeftProperty, value);
                }
            }

            public string TextRight
            {
                get
                {
                    return (string)this.GetValue(TextRightProperty);
                }
                set
                {
                    this.SetValue(TextRightProperty, value);
                }
            }
        }
    }
}
