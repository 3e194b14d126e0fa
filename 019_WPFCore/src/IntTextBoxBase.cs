/*
 * Implements a text box that edits an int held in the two-way bindable Value property. For each
 * keystroke or paste, the text it would produce is built and parsed, then checked against the sign
 * rule and the optional MinValue and MaxValue; invalid input is dropped. Enter or loss of keyboard
 * focus commits the parsed text to Value, and Escape discards edits. Every change to Value
 * rewrites Text through NumberFormat, so a successful commit shows the value in its format again.
 * MinWidthDigits sets a minimum width that fits that many nines.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace WELTETIX.WPFCore
{
    public class IntTextBoxBase : TextBox
    {
        #region Dependency Properties

        public static readonly DependencyProperty MinWidthDigitsProperty = DependencyProperty.Register("MinWidthDigits",
            typeof(int), typeof(IntTextBoxBase), new UIPropertyMetadata(0));

        /// <summary>
        /// Defaults to int.MinValue, which the default "D2" format shows as "-2147483648". Coercion
        /// clamps every assigned value to MinValue and MaxValue.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(int), typeof(IntTextBoxBase),
            new FrameworkPropertyMetadata(int.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, OnCoerceValue));

        /// <summary>
        /// Changing either bound coerces Value again, so a current value that is now out of range
        /// is clamped at once.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue",
            typeof(int?), typeof(IntTextBoxBase), new UIPropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue",
            typeof(int?), typeof(IntTextBoxBase), new UIPropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        /// <summary>
        /// This affects measure because the width sample gets a leading minus sign when negative
        /// values are allowed.
        /// </summary>
        public static readonly DependencyProperty IsNegativValueAllowedProperty = DependencyProperty.Register("IsNegativValueAllowed",
            typeof(bool), typeof(IntTextBoxBase), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        #endregion

        #region Private vars

        /// <summary>
        /// A standard numeric format for Text. "D2" pads to at least two digits, so 7 becomes "07".
        /// </summary>
        private string m_NumberFormat = "D2";

        #endregion

        public IntTextBoxBase()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #region Public properties

        public int MinWidthDigits
        {
            get { return (int)GetValue(MinWidthDigitsProperty); }
            set { SetValue(MinWidthDigitsProperty, value); }
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int? MinValue
        {
            get { return (int?)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int? MaxValue
        {
            get { return (int?)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public bool IsNegativValueAllowed
        {
            get { return (bool)GetValue(IsNegativValueAllowedProperty); }
            set { SetValue(IsNegativValueAllowedProperty, value); }
        }

        public string NumberFormat
        {
            get { return m_NumberFormat; }
            set
            {
                m_NumberFormat = value;
                // Text is reformatted at once with the new format.
                RestoreText();
            }
        }

        #endregion

        #region Event Handler

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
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

            // Zero leaves the base width unchanged.
            if (MinWidthDigits == 0)
            {
                return size;
            }

            var sb = new System.Text.StringBuilder();
            var digits = MinWidthDigits;

            if (IsNegativValueAllowed)
            {
                sb.Append("-");
            }
            // Builds the widest sample text: for example, MinWidthDigits 3 with negatives allowed
            // gives "-999".
            while (digits-- > 0)
            {
                sb.Append("9");
            }

            // Create the formatted text based on the properties set.
            var formattedText = new FormattedText(
                sb.ToString(),
                CultureInfo.CurrentCulture,
                FlowDirection,
                new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                FontSize,
                Foreground);

            // Handle trimwhen rendering a single line of Text
            formattedText.MaxLineCount = 1;
            formattedText.Trimming = TextTrimming.None;

            double textMinWidth = formattedText.Width + 6 + Padding.Left + Padding.Right;

            // Make the measured size at least as wide as the widest possible value
            size.Width = Math.Max(textMinWidth, size.Width);

            return size;
        }

        #endregion

        #region Private vars

        #endregion

        #region Public Events

        #endregion

        #region Base Override Events

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            // Selecting everything on focus lets the next typed digits replace the whole value.
            SelectAll();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape throws away the typed text and shows Value again.
                RestoreText();

                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                CommitText();

                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Runs before the base handler, so Value is updated, or the text restored, as focus
            // leaves.
            CommitText();

            base.OnLostKeyboardFocus(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // Validates the text as it would look after this input. For example, Text "12" with
            // the caret after "1" and input "5" gives "152".
            string newText = GetFinalText(e.Text);

            if (!IsTextValid(newText))
            {
                // Marking the event handled before base.OnTextInput keeps the character out of
                // Text.
                e.Handled = true;
                return;
            }

            base.OnTextInput(e);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            string paste = e.DataObject.GetData(DataFormats.UnicodeText) as string;

            // A paste is cancelled if it has no Unicode text or would make the text invalid.
            if (string.IsNullOrEmpty(paste) || !IsTextValid(GetFinalText(paste)))
            {
                e.CancelCommand();
            }
        }
        #endregion

        #region Private methods

        private string GetFinalText(string add)
        {
            var s = Text;

            // The selected range is replaced by the input, as typing or pasting over a selection
            // does.
            if (SelectionLength > 0)
                s = s.Remove(SelectionStart, SelectionLength);

            s = s.Insert(CaretIndex, add);

            return s;
        }

        private bool IsTextValid(string text)
        {
            // A lone minus sign is accepted so that a negative number can be typed one character
            // at a time.
            if (IsNegativValueAllowed && text == "-")
            {
                return true;
            }

            var value = int.MinValue;

            // int.TryParse uses the current culture and integer style, so surrounding white space
            // and a leading sign are accepted. Text too large for an int fails.
            if (int.TryParse(text, out value))
            {
                if (!IsNegativValueAllowed && value < 0)
                {
                    return false;
                }

                var minValue = MinValue;
                var maxValue = MaxValue;

                // A null bound is not checked. For example, MaxValue 59 rejects "60".
                if (minValue != null && value < minValue)
                {
                    return false;
                }

                if (maxValue != null && value > maxValue)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var numberBox = (IntTextBoxBase)sender;
            numberBox.RestoreText();
        }

        private static object OnCoerceValue(DependencyObject sender, object baseValue)
        {
            var numberBox = (IntTextBoxBase)sender;
            var intValue = (int)baseValue;

            var minValue = numberBox.MinValue;
            // MinValue is tested first, so if MinValue is greater than MaxValue, a value below
            // MinValue comes back as MinValue.
            if (minValue != null && intValue < minValue.Value)
                return minValue.Value;

            var maxValue = numberBox.MaxValue;
            if (maxValue != null && intValue > maxValue.Value)
                return maxValue.Value;

            return baseValue;
        }

        private void CommitText()
        {
            var value = int.MinValue;

            // Text is taken only if it parses and coercion would leave it unchanged, meaning it
            // lies within the bounds; otherwise Text is reset from Value. When the assignment
            // changes Value, OnValueChanged reformats Text.
            if (int.TryParse(Text, out value) && (int)OnCoerceValue(this, value) == value)
            {
                Value = value;
            }
            else
            {
                RestoreText();
            }
        }

        private void RestoreText()
        {
            // Value.ToString formats with m_NumberFormat in the current culture.
            Text = Value.ToString(m_NumberFormat);
        }

        #endregion
    }
}
