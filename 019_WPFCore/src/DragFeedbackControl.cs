/*
 * Turns one or more UI elements into rectangles painted with VisualBrush images of them and
 * exposes those rectangles through the read-only Items dependency property. Both constructors pass
 * their elements to ConvertList, which replaces Items in one step, and then set DisplayCount. The
 * layout preference is a per-instance dependency property, while the maximum element count is a
 * static value shared by every instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Shapes;

namespace WELTETIX.WPFCore
{
	public class DragFeedbackControl : Control
	{
		#region private static Members

		private static int _sMaxNumOfUIElements = 6;
		#endregion

		#region public Members

		static DragFeedbackControl() {
			// Points the default style key at this type, so the control's template is looked up
			// for DragFeedbackControl rather than for Control.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DragFeedbackControl), new FrameworkPropertyMetadata(typeof(DragFeedbackControl)));
		}

		/// <summary>
		/// Wraps the single element in a list so it goes through the same conversion as the list
		/// constructor, and fixes DisplayCount at 1.
		/// </summary>
		public DragFeedbackControl(UIElement uiElement) {
			List<UIElement> myUiElements = new List<UIElement>();
			myUiElements.Add(uiElement);
			ConvertList(myUiElements);
			DisplayCount = 1;
		}

		/// <summary>
		/// displayCount is stored as given and is not checked against the list length: three
		/// elements with displayCount 10 still store 10. A null list throws when ConvertList
		/// enumerates it.
		/// </summary>
		public DragFeedbackControl(List<UIElement> uiElements, int displayCount) {
			ConvertList(uiElements);
			DisplayCount = displayCount;
		}

		/// <summary>
		/// The key stays private, so only this class can assign Items, while outside code reads it
		/// through ItemsProperty.
		/// </summary>
		private static readonly DependencyPropertyKey ItemsPropertyKey =
		  DependencyProperty.RegisterReadOnly("Items", typeof(ReadOnlyObservableCollection<UIElement>),
		  typeof(DragFeedbackControl), new FrameworkPropertyMetadata((PropertyChangedCallback)null));


		public static readonly DependencyProperty ItemsProperty =
		  ItemsPropertyKey.DependencyProperty;

		public ReadOnlyObservableCollection<UIElement> Items {
			get { return (ReadOnlyObservableCollection<UIElement>)GetValue(ItemsProperty); }
		}

		public static readonly DependencyProperty DisplayCountProperty = DependencyProperty.Register("DisplayCount",
		typeof(int), typeof(DragFeedbackControl), new FrameworkPropertyMetadata(0));
		public int DisplayCount {
			get { return (int)GetValue(DisplayCountProperty); }
			set { SetValue(DisplayCountProperty, value); }
		}

		public static readonly DependencyProperty PreferredLayoutTypeProperty = DependencyProperty.Register("PreferredLayoutType",
		typeof(LayoutType), typeof(DragFeedbackControl), new FrameworkPropertyMetadata(LayoutType.Pile));
		public LayoutType PreferredLayoutType {
			get { return (LayoutType)GetValue(PreferredLayoutTypeProperty); }
			set { SetValue(PreferredLayoutTypeProperty, value); }
		}

        
		/// <summary>
		/// Static, so a value set here applies to every DragFeedbackControl at once.
		/// </summary>
		public static int PreferredMaximumNumberOfUIElements {
			get { return DragFeedbackControl._sMaxNumOfUIElements; }
			set { DragFeedbackControl._sMaxNumOfUIElements = value; }
		}
		#endregion

		#region private Member

		/// <summary>
		/// Each rectangle is sized from the element's RenderSize at the moment of conversion, so an
		/// element that has not been laid out yet gives a 0×0 rectangle. Stretch.None with left
		/// alignment draws the element at its natural size, pinned to the left, instead of scaling
		/// it to fill the rectangle.
		/// </summary>
		private void ConvertList(List<UIElement> uiElements) {
			ObservableCollection<UIElement> items = new ObservableCollection<UIElement>();
			foreach (UIElement uiElement in uiElements) {
				Rectangle rectangle = new Rectangle();
				rectangle.Width = uiElement.RenderSize.Width;
				rectangle.Height = uiElement.RenderSize.Height;
				VisualBrush vb = new VisualBrush(uiElement);
				vb.Stretch = Stretch.None;
				vb.AlignmentX = System.Windows.Media.AlignmentX.Left;
				rectangle.Fill = vb;
				items.Add(rectangle);
			}
			// Wrapping the collection as read-only stops consumers of Items from adding or
			// removing rectangles.
			SetValue(ItemsPropertyKey, new ReadOnlyObservableCollection<UIElement>(items));
		}
		#endregion
	}
}
