using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace WELTETIX.WPFCore {
	/// <summary>
	/// ContentControl which becomes an editable TextBox when double-clicked and back to normal TextBlock when focus is lost.
	/// </summary>
	[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
	public class EditTextBlock : ContentControl {

		/// <summary>
		/// The text box of this control.
		/// </summary>
		private TextBox m_TextBox;

		/// <summary>
		/// The text at the moment edit mode was entered.
		/// </summary>
		private string m_OriginalText;

		static EditTextBlock() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(EditTextBlock), new FrameworkPropertyMetadata(typeof(EditTextBlock)));
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EditTextBlock() {
			EditTextBlockFlags = EditTextBlockFlags.StartEditOnEnter | EditTextBlockFlags.StartEditOnF2
			                     | EditTextBlockFlags.StartEditOnDoubleClick | EditTextBlockFlags.SetCursorToClickPosition;
		}

		#region Event EditTextChanged
		/// <summary>
		/// Occurs, when <see cref="EditTextBlock"> content is changed by user.
		/// </summary>
		public static readonly RoutedEvent EditTextChangedEvent = EventManager.RegisterRoutedEvent("EditTextChanged", RoutingStrategy.Bubble, typeof(EditTextChangedEventHandler), typeof(EditTextBlock));

		/// <summary>
		/// Occurs, when <see cref="EditTextBlock"> content is changed by user.
		/// </summary>
		public event EditTextChangedEventHandler EditTextChanged {
			add { AddHandler(EditTextChangedEvent, value); }
			remove { RemoveHandler(EditTextChangedEvent, value); }
		}
		#endregion

		#region Property IsInEditMode
		/// <summary>
		/// Property accessor for <see cref="IsInEditModeProperty"/>.
		/// </summary>
		/// <seealso cref="IsInEditModeProperty"/>
		public bool IsInEditMode {
			get { return (bool) GetValue(IsInEditModeProperty); }
			set { SetValue(IsInEditModeProperty, value); }
		}

		/// <summary>
		/// Dependency property for <see cref="IsInEditModeProperty"/>.
		/// </summary>
		public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditTextBlock),
				new PropertyMetadata(false, OnIsInEditModeChanged, OnCoerceIsInEditMode));

		/// <summary>
		/// If we change CanEdit to false
		/// and <see cref="EditTextBlock"> is still in edit mode,
		/// go back to non-edit-mode.
		/// </summary>
		/// <param name="d"></param>
		/// <param name="baseValue"></param>
		/// <returns></returns>
		private static object OnCoerceIsInEditMode(DependencyObject d, object baseValue) {
			var target = (EditTextBlock) d;
			if (!target.CanEdit) {
				return false;
			}
			return baseValue;
		}

		private static void OnIsInEditModeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
			var target = (EditTextBlock) depObj;

			if ((bool) e.NewValue) {
				// Snapshots the text at entry, so EndEdit can tell whether the user changed it.
				target.m_OriginalText = target.Text;
				if (target.m_TextBox != null) {
					target.m_TextBox.Text = target.Text;
				}
			}

			// When edit mode ends while focus is inside, focus returns to this control so keyboard
			// focus stays here.
			if (!target.IsInEditMode && target.IsKeyboardFocusWithin) {
				target.Focus();
			}

		}
		#endregion

		#region Property CanEdit
		/// <summary>
		/// Dependency property, for <see cref="CanEdit"/>.
		/// </summary>
		/// <seealso cref="CanEdit"/>
		public static readonly DependencyProperty CanEditProperty = DependencyProperty.Register("CanEdit", typeof(bool), typeof(EditTextBlock), new PropertyMetadata(false));

		/// <summary>
		/// Gets or sets if this control can be edited
		/// (i.e. it can become an <see cref="IsInEditMode">).
		/// </summary>
		public bool CanEdit {
			get { return (bool) GetValue(CanEditProperty); }
			set { SetValue(CanEditProperty, value); }
		}
		#endregion

		#region Property Text
		/// <summary>
		/// Dependency property for <see cref="Text"/>.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditTextBlock), new PropertyMetadata(null));

		/// <summary>
		/// Access to | Text | property.
		/// </summary>
		public string Text {
			get { return (string) GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		#endregion

		#region Property EditTextBlockFlags
		/// <summary>
		/// <see cref="EditTextBlockFlags"/> of this edittextblock.
		/// </summary>
		/// <remarks>
		/// Default : all flags but <see cref="EditTextBlockFlags.StartEditOnClick"/> 
		/// and <see cref="EditTextBlockFlags.SelectAllOnEditBegin"/> are set.
		/// </remarks>
		public EditTextBlockFlags EditTextBlockFlags { get; set; }
		#endregion

		#region Method CancelEdit
		/// <summary>
		/// Leave edit mode without modifying <see cref="Text">.
		/// </summary>
		/// <remarks>
		/// This is the same as <see cref="IsInEditMode"> <c>= false</c>.
		/// </remarks>
		public void CancelEdit() {
			IsInEditMode = false;
		}
		#endregion

		#region Method EndEdit
		/// <summary>
		/// Leave edit mode and modify <see cref="Text"> to the current text of the <see cref="TextBox"> part.
		/// </summary>
		/// <remarks>
		/// If the text hasn't changed (ordinal equals comparison), text isn't modified.
		/// </remarks>
		public void EndEdit() {
			// Outside edit mode this does nothing, so the deferred call from LostFocus after Enter
			// or Escape is harmless.
			if (IsInEditMode) {
				// Ordinal comparison. Text is written and EditTextChanged raised only on a real
				// change. With no text box, edit mode just ends.
				if (m_TextBox != null && m_TextBox.Text != m_OriginalText) {

					Text = m_TextBox.Text;
					OnEditTextChanged(new EditTextChangedEventArgs(EditTextChangedEvent, Text));
				}

				// Text is assigned while still in edit mode, before leaving it.
				IsInEditMode = false;
			}
		}
		#endregion

		/// <summary>
		/// Raises the event <see cref="EditTextChangedEvent"> (see <see cref="EditTextChanged">).
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnEditTextChanged(EditTextChangedEventArgs e) {
			RaiseEvent(e);
		}

		#region OnTemplateApply
		/// <summary>
		/// <see cref="FrameworkElement.OnApplyTemplate"> override.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			// The part is optional. Without it, edit mode never changes Text.
			m_TextBox = GetTemplateChild("PART_TextBox") as TextBox;
			if (m_TextBox != null) {
				m_TextBox.Text = Text;

				// Loaded is used to focus the box and place the caret when it appears.
				m_TextBox.Loaded += OnTextBoxLoaded;
				m_TextBox.LostFocus += OnTextBoxLostFocus;

				m_TextBox.KeyDown += OnTextBoxKeyDown;
			}
		}
		#endregion

		#region OnKeyDown
		/// <summary>
		/// If <see cref="KeyDown"/> is a trigger, start editing.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e) {
			// CanEdit is not checked here. Coercion keeps IsInEditMode false then, but the key is
			// still marked handled.
			if ((e.Key == Key.Enter && (EditTextBlockFlags & EditTextBlockFlags.StartEditOnEnter) != 0) ||
			    (e.Key == Key.F2 && (EditTextBlockFlags & EditTextBlockFlags.StartEditOnF2) != 0)) {
				IsInEditMode = true;
				e.Handled = true;
			} else {
				base.OnKeyDown(e);
			}
		}
		#endregion

		#region OnMouseLeftButtonDown
		/// <summary>
		/// If start edit mode by mouseclick was set, do it if appropriate.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			base.OnMouseLeftButtonDown(e);

			if (CanEdit) {
				// ClickCount is 1 for a single click and 2 for a double click. Each case needs its
				// own flag.
				if (((EditTextBlockFlags & EditTextBlockFlags.StartEditOnClick) != 0 && e.ClickCount == 1) ||
				    ((EditTextBlockFlags & EditTextBlockFlags.StartEditOnDoubleClick) != 0 && e.ClickCount == 2)) {
					IsInEditMode = true;
					e.Handled = true;
				}
			}
		}
		#endregion

		protected override void OnGotFocus(RoutedEventArgs e) {
			base.OnGotFocus(e);
		}

		#region TextBox events
		/// <summary>
		/// Gives focus to the <see cref="TextBox"> part and selects all text if designed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// <seealso cref="OnIsInEditModeChanged"/>
		private void OnTextBoxLoaded(object sender, RoutedEventArgs e) {
			var textBox = sender as TextBox;
			textBox.Focus();

			if ((EditTextBlockFlags & EditTextBlockFlags.SetCursorToClickPosition) != 0) {
				// The mouse position is relative to this control. Shifting it by the box's left
				// margin maps it into the box. An index of -1 leaves the caret where it is.
				Point pos = MouseUtil.GetPosition(this);
				pos.X -= textBox.Margin.Left;

				int index = textBox.GetCharacterIndexFromPoint(pos, true);
				if (index > -1) {
					textBox.SelectionStart = index;
				}
			} else if ((EditTextBlockFlags & EditTextBlockFlags.SelectAllOnEditBegin) != 0) {
				textBox.SelectAll();
			}
		}

		/// <summary>
		/// If "Escape" or "Enter" is pressed, stop editing.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTextBoxKeyDown(object sender, KeyEventArgs e) {
			// Marked handled so the bubbling KeyDown does not reach this control's OnKeyDown,
			// where Enter would start edit mode again.
			if (e.Key == Key.Enter) {
				EndEdit();
				e.Handled = true;
			} else if (e.Key == Key.Escape) {
				CancelEdit();
				e.Handled = true;
			}
		}

		/// <summary>
		/// The textbox lost focus. Stop editing and fire the event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTextBoxLostFocus(object sender, RoutedEventArgs e) {
			// Deferred at Background priority so pending input runs first. If Enter or Escape
			// already ended edit mode, EndEdit does nothing.
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new MethodNoParam(delegate {
				EndEdit();
			}));
		}

		#endregion
	}
}
