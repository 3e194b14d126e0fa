/*
 * Adds stepping to the integer text box: the Up and Down arrows, the mouse wheel and two
 * class-bound routed commands each change Value by one. Every step goes through HandleIncDec,
 * which refuses to go below zero when negative values are not allowed. Setting Value then runs
 * coercion, which clamps the result to MinValue and MaxValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System;

namespace WELTETIX.WPFCore
{
    public class IntTextBox : IntTextBoxBase
    {
        #region Routed commands

        static RoutedCommand CmdIncrease;
        static RoutedCommand CmdDecrease;

        #endregion

        static IntTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IntTextBox), new FrameworkPropertyMetadata(typeof(IntTextBox)));

            #region Routed Command Initialization

            CmdIncrease = new RoutedCommand("CmdIncrease", typeof(IntTextBox));
            CmdDecrease = new RoutedCommand("CmdDecrease", typeof(IntTextBox));

            // Class bindings are registered once per type, so every IntTextBox runs these commands
            // without needing its own CommandBindings.
            CommandManager.RegisterClassCommandBinding(typeof(IntTextBox), new CommandBinding(CmdIncrease, OnCmdIncrease));
            CommandManager.RegisterClassCommandBinding(typeof(IntTextBox), new CommandBinding(CmdDecrease, OnCmdDecrease));

            #endregion
        }

        private static void OnCmdIncrease(object sender, ExecutedRoutedEventArgs e)
        {
            var numericTextBox = sender as IntTextBox;

            if (null != numericTextBox)
            {
                numericTextBox.HandleIncDec(1);
            }
        }

        private static void OnCmdDecrease(object sender, ExecutedRoutedEventArgs e)
        {
            var numericTextBox = sender as IntTextBox;

            if (null != numericTextBox)
            {
                numericTextBox.HandleIncDec(-1);
            }
        }
        protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // Math.Sign turns any wheel delta into a single step: a delta of 120 gives +1, and
            // -120 gives -1.
            HandleIncDec(Math.Sign(e.Delta));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // The arrows are handled in the preview phase and marked handled, so the text box
                // never uses them to move the caret.
                HandleIncDec((e.Key == Key.Up) ? 1 : -1);

                e.Handled = true;
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        private void HandleIncDec(int delta)
        {
            // Example: with Value 0, delta -1 and negatives not allowed, the method returns
            // without a change. The sum uses int arithmetic, so in an unchecked context
            // int.MinValue plus -1 wraps to int.MaxValue.
            if (IsNegativValueAllowed == false && Value + delta < 0)
            {
                return;
            }

            // Example: with MaxValue 10 and Value 10, adding 1 sets 11, which coercion turns back
            // into 10, so no change is raised.
            Value += delta;
        }
    }
}
