/*
 * Extends InfoTextBox with a clear-text command and a drop-down context menu property; each
 * instance binds the shared static CmdDeleteText command to a handler that empties its own Text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// 情報を表示する TextBox
    /// </summary>
    public class SearchTextBox : InfoTextBox
    {
        #region Dependency Property

        /// <summary>
        /// One command object serves all instances; which box clears depends on where the command
        /// is routed, since each instance registers its own binding.
        /// </summary>
        public static RoutedCommand CmdDeleteText = new RoutedCommand();

        public static readonly DependencyProperty DropDownMenuProperty =
            DependencyProperty.Register("DropDownMenu", typeof(ContextMenu), typeof(SearchTextBox),
                new UIPropertyMetadata(null));

        public ContextMenu DropDownMenu
        {
            get { return (ContextMenu)GetValue(DropDownMenuProperty); }
            set { SetValue(DropDownMenuProperty, value); }
        }

        #endregion // Dependency Property

        #region Constructors

        static SearchTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty
                .OverrideMetadata(typeof(SearchTextBox),
                new FrameworkPropertyMetadata(typeof(SearchTextBox)));
        }

        public SearchTextBox()
        {
            // Registered per instance so executing the command clears only the box whose binding
            // receives it.
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(
                CmdDeleteText, ExecuteDeleteText));
        }
        
        #endregion // Constructors
        
        #region Event Method
        
        private void ExecuteDeleteText(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Marking the event handled stops the routed command from travelling further up the
            // element tree.
            e.Handled = true;
            this.Text = null;
        }
        
        #endregion // Event Method
    }
}
