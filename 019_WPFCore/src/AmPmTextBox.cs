/*
 * Implements a text box that holds only an AM/PM choice, kept in the nullable, two-way bindable
 * IsAM property. Typing the first letter of the current culture's AM or PM designator sets IsAM,
 * ignoring case, and the change callback then writes the full designator, or null, into Text.
 * Other typed characters, space, Delete, Backspace and pastes are all swallowed, so Text changes
 * only through IsAM. When measured, the box is kept at least as wide as the wider of the two
 * designators in its current font, plus a margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Annotations;
using System.Windows.Automation.Peers;
using System.Globalization;

namespace WELTETIX.WPFCore
{
    public class AmPmTextBox : TextBox
    {
        /// <summary>
        /// The static constructor reads this once, and all instances share it. It holds the first
        /// character of the current culture's AM designator. If the designator is empty, the letter
        /// stays empty and no typed text matches it.
        /// </summary>
        static string s_AmLetter;
        static string s_PmLetter;


        #region Dependency properties

        /// <summary>
        /// Null means neither AM nor PM is chosen, and null is the default. The value binds two
        /// way, so a keystroke that sets it is pushed back to the binding source.
        /// </summary>
        public static readonly DependencyProperty IsAMProperty =
            DependencyProperty.Register("IsAM", typeof(bool?), typeof(AmPmTextBox),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnIsAMChanged)
            );

        static AmPmTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(AmPmTextBox), new FrameworkPropertyMetadata(typeof(AmPmTextBox)));

            // For a culture whose AM designator is "AM", this keeps "A", so typing a or A selects
            // AM.
            s_AmLetter = DateTimeFormatInfo.CurrentInfo.AMDesignator;
            if (!String.IsNullOrEmpty(s_AmLetter))
                s_AmLetter = s_AmLetter.Substring(0, 1);

            s_PmLetter = DateTimeFormatInfo.CurrentInfo.PMDesignator;
            if (!String.IsNullOrEmpty(s_PmLetter))
                s_PmLetter = s_PmLetter.Substring(0, 1);
        }

        public AmPmTextBox()
            : base()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public bool? IsAM
        {
            get { return (bool?)GetValue(IsAMProperty); }
            set { SetValue(IsAMProperty, value); }
        }

        private static void OnIsAMChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Text is left untouched when IsInDesignMode reports design mode.
            if (sender.IsInDesignMode())
                return;

            var textBox = sender as AmPmTextBox;
            if (textBox != null && DateTimeFormatInfo.CurrentInfo != null)
            {
                var isAM = (bool?)args.NewValue;
                if (isAM != null)
                {
                    // Text shows the whole designator, e.g. "PM" for false, not only the letter
                    // that was typed.
                    textBox.Text = (isAM.Value) ? DateTimeFormatInfo.CurrentInfo.AMDesignator : DateTimeFormatInfo.CurrentInfo.PMDesignator;
                }
                else
                {
                    textBox.Text = null;
                }
            }
        }


        #endregion

        #region Event Handler

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The paste handler is registered only while the control is loaded and is removed
            // again on unload.
            DataObject.AddPastingHandler(this, OnPasting);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DataObject.RemovePastingHandler(this, OnPasting);
        }
        #endregion

        #region Measure override

        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);

            // The box only ever widens here; a larger width from the base measure is kept.
            size.Width = Math.Max(MinimumWidth, size.Width);

            return size;
        }

        #endregion

        #region Base Override Events

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            SelectAll();
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // String.Compare with ignoreCase true compares in the current culture, so "p" and "P"
            // both match a letter "P". A character that matches neither letter leaves IsAM
            // unchanged.
            if (String.Compare(e.Text, s_AmLetter, true) == 0)
                IsAM = true;
            else if (String.Compare(e.Text, s_PmLetter, true) == 0)
                IsAM = false;

            // Input is always marked handled and base.OnTextInput is never called, so no typed
            // character reaches Text directly.
            e.Handled = true;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Ignore space, delete and backspace
            if ((e.Key == Key.Space) || (e.Key == Key.Delete) || (e.Key == Key.Back))
            {
                // These keys would edit Text outside IsAM, so they are consumed before the base
                // text box sees them. Other keys, such as the arrows, go through.
                e.Handled = true;
                return;
            }

            base.OnPreviewKeyDown(e);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Every paste is cancelled, whatever it contains.
            e.CancelCommand();
        }
        #endregion

        #region Public Events

        #endregion

        #region Private vars
        private double? m_MinWidth = null;
        private double MinimumWidth
        {
            get
            {
                // The width is computed once per instance, from the font and culture at first use,
                // and reused afterwards.
                if (m_MinWidth == null)
                {
                    // Create the formatted text based on the am designator.
                    var formattedText1 = new FormattedText(
                        DateTimeFormatInfo.CurrentInfo.AMDesignator,
                        CultureInfo.CurrentCulture,
                        FlowDirection,
                        new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                        FontSize,
                        Foreground);

                    // Handle trimwhen rendering a single line of Text
                    formattedText1.MaxLineCount = 1;
                    formattedText1.Trimming = TextTrimming.None;

                    // Create the formatted text based on the pm designator.
                    var formattedText2 = new FormattedText(
                        DateTimeFormatInfo.CurrentInfo.PMDesignator,
                        CultureInfo.CurrentCulture,
                        FlowDirection,
                        new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                        FontSize,
                        Foreground);

                    // Handle trimwhen rendering a single line of Text
                    formattedText2.MaxLineCount = 1;
                    formattedText2.Trimming = TextTrimming.None;

                    // Width of the wider single-line designator plus 5 units. For example, widths
                    // of 18 and 19 give 24.
                    m_MinWidth = Math.Max(formattedText1.Width, formattedText2.Width) + 5;
                }

                return m_MinWidth.Value;
            }
        }


        #endregion

        #region Private Methods
        #endregion
    }
}
