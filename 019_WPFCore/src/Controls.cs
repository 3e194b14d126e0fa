/*
 * WPF controls and helpers built on dependency properties. TemplateButton picks between two
 * templates whenever its state or either template changes, and it flips a two-way bound state on
 * click. InfoTextBox keeps a read-only HasText flag current for its template. CalendarDate lets a
 * month page refresh a reused day cell in one step. DateTimePart is an attached property that
 * links a TimeSpanPicker's time both ways to the time of day of a bound DateTime?, keeping the
 * date.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WELTETIX.WPFCore
{
    /// <summary>A button drawn with NormalTemplate, or with AlternateTemplate while IsAlternateState is set. When IsAlternateState
    /// is bound two-way (DropDownButton binds its menu's IsOpen), a click toggles it.</summary>
    public class TemplateButton : Button
    {
        /// <summary>
        /// All three properties share OnTemplateChanged, so changing the state or either template
        /// chooses the template again.
        /// </summary>
        public static readonly DependencyProperty IsAlternateStateProperty =
            DependencyProperty.Register("IsAlternateState", typeof(bool), typeof(TemplateButton), new FrameworkPropertyMetadata(false, OnTemplateChanged));
        public static readonly DependencyProperty NormalTemplateProperty =
            DependencyProperty.Register("NormalTemplate", typeof(ControlTemplate), typeof(TemplateButton), new FrameworkPropertyMetadata(null, OnTemplateChanged));
        public static readonly DependencyProperty AlternateTemplateProperty =
            DependencyProperty.Register("AlternateTemplate", typeof(ControlTemplate), typeof(TemplateButton), new FrameworkPropertyMetadata(null, OnTemplateChanged));

        public bool IsAlternateState
        {
            get { return (bool)GetValue(IsAlternateStateProperty); }
            set { SetValue(IsAlternateStateProperty, value); }
        }

        public ControlTemplate NormalTemplate
        {
            get { return (ControlTemplate)GetValue(NormalTemplateProperty); }
            set { SetValue(NormalTemplateProperty, value); }
        }

        public ControlTemplate AlternateTemplate
        {
            get { return (ControlTemplate)GetValue(AlternateTemplateProperty); }
            set { SetValue(AlternateTemplateProperty, value); }
        }

        private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (TemplateButton)d;
            // AlternateTemplate is used only while IsAlternateState is true and it is set; for
            // example, state true with no AlternateTemplate still gives NormalTemplate.
            ControlTemplate template = button.IsAlternateState && button.AlternateTemplate != null ? button.AlternateTemplate : button.NormalTemplate;
            // A null choice keeps the current Template instead of clearing it.
            if (template != null) button.Template = template;
        }

        protected override void OnClick()
        {
            // Only a two-way binding makes the click toggle the state; a local value or a one-way
            // binding is left as it is. SetCurrentValue changes the value without replacing the
            // binding.
            BindingExpression binding = BindingOperations.GetBindingExpression(this, IsAlternateStateProperty);
            if (binding != null && binding.ParentBinding.Mode == BindingMode.TwoWay)
                SetCurrentValue(IsAlternateStateProperty, !IsAlternateState);
            // The state flips before base.OnClick raises Click, so Click handlers and commands
            // already see the new value.
            base.OnClick();
        }
    }

    /// <summary>A text box that shows InfoText (greyed, from the template) while it is empty.</summary>
    public class InfoTextBox : TextBox
    {
        public static readonly DependencyProperty InfoTextProperty =
            DependencyProperty.Register("InfoText", typeof(string), typeof(InfoTextBox), new UIPropertyMetadata(null));
        /// <summary>
        /// Outside code can only read HasText; the private key lets this class alone set it.
        /// </summary>
        private static readonly DependencyPropertyKey HasTextPropertyKey =
            DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(InfoTextBox), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

        static InfoTextBox()
        {
            // Makes the default style lookup use this type, so the theme style for InfoTextBox
            // applies instead of the TextBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoTextBox), new FrameworkPropertyMetadata(typeof(InfoTextBox)));
        }

        public string InfoText
        {
            get { return (string)GetValue(InfoTextProperty); }
            set { SetValue(InfoTextProperty, value); }
        }

        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Recomputed after every text change; null or empty text gives false.
            SetValue(HasTextPropertyKey, !String.IsNullOrEmpty(Text));
        }
    }

    /// <summary>The editable text field of FilePathControl.</summary>
    public class EditTextControl : TextBox
    {
    }
}

namespace WELTETIX.WPFCore.Controls.Calendar
{
    /// <summary>One day cell of CalendarControl's month page; the cells are reused from month to month (InternalUpdate).</summary>
    public class CalendarDate : System.ComponentModel.INotifyPropertyChanged
    {
        public CalendarDate(DateTime date) { Date = date; }
        public DateTime Date { get; private set; }
        public bool IsOtherMonth { get; set; }
        public bool IsSelectable { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies another cell's values into this reused instance and raises PropertyChanged with a
        /// null name, which WPF bindings read as every property having changed.
        /// </summary>
        internal void InternalUpdate(CalendarDate other)
        {
            Date = other.Date;
            IsOtherMonth = other.IsOtherMonth;
            IsSelectable = other.IsSelectable;
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// Shows only the day number, e.g. 7 for the seventh of a month.
        /// </summary>
        public override string ToString() { return Date.Day.ToString(); }
    }
}

namespace WELTETIX.WPFCore
{
    /// <summary>Joins a TimeSpanPicker to the time of day of a DateTime? (DateTimePicker's template binds DateTime two-way; the date part is kept).</summary>
    public static class DateTimePart
    {
        /// <summary>
        /// BindsTwoWayByDefault lets a plain binding write the combined value back without
        /// Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.RegisterAttached("DateTime", typeof(DateTime?), typeof(DateTimePart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDateTimeChanged));

        public static DateTime? GetDateTime(DependencyObject d) { return (DateTime?)d.GetValue(DateTimeProperty); }
        public static void SetDateTime(DependencyObject d, DateTime? value) { d.SetValue(DateTimeProperty, value); }

        private static void OnDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = d as TimeSpanPicker;
            if (picker == null) return;
            // Removing before adding keeps a single handler per picker, although this runs on
            // every value change.
            picker.TimeSpanChanged -= OnTimeSpanChanged;
            picker.TimeSpanChanged += OnTimeSpanChanged;
            var value = (DateTime?)e.NewValue;
            // Only the time of day reaches the picker; a null DateTime clears it.
            picker.TimeSpan = value.HasValue ? value.Value.TimeOfDay : (TimeSpan?)null;
        }

        private static void OnTimeSpanChanged(object sender, RoutedPropertyChangedEventArgs<TimeSpan?> e)
        {
            var picker = (TimeSpanPicker)sender;
            DateTime? value = GetDateTime(picker);
            // Writes back only when both values exist and the time really differs, which ends the
            // echo caused by setting TimeSpan above. Example: day D at 08:00 and a picked 09:30
            // give day D at 09:30; a cleared time or a null DateTime leaves the DateTime
            // unchanged.
            if (value.HasValue && e.NewValue.HasValue && value.Value.TimeOfDay != e.NewValue.Value)
                picker.SetCurrentValue(DateTimeProperty, value.Value.Date + e.NewValue.Value);
        }
    }
}
