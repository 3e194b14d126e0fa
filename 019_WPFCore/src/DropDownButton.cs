/*
 * A button that shows a ContextMenu as its drop-down. The constructor binds the inherited
 * alternate state two-way to the menu's IsOpen, so opening or closing either one updates the
 * other. Placement and the two offsets are dependency properties. Their change callbacks push each
 * new value onto whatever menu is assigned at that moment, and assigning a menu copies all three
 * current values onto it. Because of this, the order in which a menu and its settings are set does
 * not matter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace WELTETIX.WPFCore {
    public class DropDownButton : TemplateButton
    {
		public DropDownButton()
		{
			// The path is resolved against this button, so while DropDownMenu is null there is no
			// IsOpen to reach. The binding re-resolves once a menu is set, because DropDownMenu is
			// a dependency property.
			Binding bind = new Binding("DropDownMenu.IsOpen");
			bind.Source = this;
			bind.Mode = BindingMode.TwoWay;
			SetBinding(IsAlternateStateProperty, bind);
		}
		public static readonly DependencyProperty DropDownMenuProperty = DependencyProperty.Register(
			"DropDownMenu", typeof(ContextMenu), typeof(DropDownButton), new FrameworkPropertyMetadata((ContextMenu)null,
				new PropertyChangedCallback(OnDropDownMenuChanged)));

		/// <summary>
		/// Defaults to Bottom, so the menu opens below the button.
		/// </summary>
		public static readonly DependencyProperty PlacementModeProperty = DependencyProperty.Register(
			"PlacementMode", typeof(PlacementMode), typeof(DropDownButton), new FrameworkPropertyMetadata(PlacementMode.Bottom,
				new PropertyChangedCallback(OnPlacementChanged)));

		public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register(
			"HorizontalOffset", typeof(double), typeof(DropDownButton), new UIPropertyMetadata((double)0,
				new PropertyChangedCallback(OnHorizontalOffsetChanged)));

		public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register(
			"VerticalOffset", typeof(double), typeof(DropDownButton), new UIPropertyMetadata((double)0,
				new PropertyChangedCallback(OnVerticalOffsetChanged)));


		public ContextMenu DropDownMenu
		{
			get { return (ContextMenu)GetValue(DropDownMenuProperty); }
			set { SetValue(DropDownMenuProperty, value); }
		}

		public PlacementMode PlacementMode
		{
			get
            {
                return (PlacementMode)GetValue(PlacementModeProperty);
            }
			set
            {
                SetValue(PlacementModeProperty, value);
            }
		}

		public double HorizontalOffset
		{
			get
            {
                return (double)GetValue(HorizontalOffsetProperty);
            }
			set
            {
                SetValue(HorizontalOffsetProperty, value);
            }
		}

		public double VerticalOffset
		{
			get
            {
                return (double)GetValue(VerticalOffsetProperty);
            }
			set
            {
                SetValue(VerticalOffsetProperty, value);
            }
		}

		/// <summary>
		/// Copies the current placement and offsets because the other callbacks skip their update
		/// while no menu is assigned. For example, a HorizontalOffset of 5 set before the menu is
		/// dropped there and applied here. PlacementTarget is this button, so placement and offsets
		/// are measured from it.
		/// </summary>
		public static void OnDropDownMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DropDownButton ddb = (DropDownButton)d;
			ContextMenu cm = e.NewValue as ContextMenu;
			if (cm != null)
			{
				cm.PlacementTarget = ddb;
				cm.Placement = ddb.PlacementMode;
                cm.HorizontalOffset = ddb.HorizontalOffset;
                cm.VerticalOffset = ddb.VerticalOffset;
				// StaysOpen true keeps the menu open until IsOpen is set false, for example
				// through the two-way binding.
				cm.StaysOpen = true;
			}
		}

		/// <summary>
		/// Forwards the value only when a menu exists; otherwise OnDropDownMenuChanged applies it
		/// later.
		/// </summary>
		public static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DropDownButton ddb = (DropDownButton)d;
			ContextMenu cm = ddb.DropDownMenu;
			if (cm != null)
			{
				cm.HorizontalOffset = (double)e.NewValue;
			}
		}

		public static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DropDownButton ddb = (DropDownButton)d;
			ContextMenu cm = ddb.DropDownMenu;
			if (cm != null)
			{
				cm.VerticalOffset = (double)e.NewValue;
			}
		}

		public static void OnPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DropDownButton ddb = (DropDownButton)d;
			ContextMenu cm = ddb.DropDownMenu;
			if (cm != null)
			{
				cm.Placement = (PlacementMode)e.NewValue;
			}
		}
	}
}
