/*
 * An adorner that shows a given feedback element over an adorned element, shifted by TopLeft. The
 * constructor looks up the adorner layer of a separate container element. Attach and Detach add
 * the adorner to that layer or remove it, and a flag makes repeated calls do nothing. Setting
 * TopLeft asks the layer to re-render while attached. The single visual child is a
 * ContentPresenter that takes no hit tests.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WELTETIX.WPFCore
{
	/// <summary>
	/// Does some visual feedback during drag and drop. This class is not intended to be used on its own.
	/// It should be overridden to achieve a nicer feedback than it already has.
	/// </summary>
	class DropFeedbackAdorner : System.Windows.Documents.Adorner
	{
		ContentPresenter _ContentPresenter;
		Point _TopLeft;
		
		#region Construction and Destruction

		public DropFeedbackAdorner(UIElement feedbackUIElement, UIElement adornedUIElement, UIElement adornerContainer) : base(adornedUIElement)
		{
			IsClipEnabled = true;
			// The layer comes from the container, not the adorned element, so the feedback is
			// drawn in the container's layer.
			_AdornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(adornerContainer);
			
			_ContentPresenter = new ContentPresenter();
			// Without this, the feedback could itself become the element under the mouse during a
			// drag.
			_ContentPresenter.IsHitTestVisible = false;
			_ContentPresenter.Content = feedbackUIElement;
		}

		#endregion //Construction and Destruction

		#region Functions

		public Point TopLeft
		{
			get	{ return _TopLeft; }
			set	{ _TopLeft = value; UpdateAdorner(); }
		}

		bool _IsAttached;
		System.Windows.Documents.AdornerLayer _AdornerLayer;
		
		public void Attach()
		{
			if (_IsAttached)
				return;
			_AdornerLayer.Add(this);
			_IsAttached = true;
		}

		public void Detach()
		{
			if (!_IsAttached)
				return;
			_AdornerLayer.Remove(this);
			_IsAttached = false;
		}

		public void UpdateAdorner()
		{
			if (_IsAttached && _AdornerLayer != null)
				_AdornerLayer.Update(AdornedElement);
		}

		#endregion //Functions
		
		#region Overrides
		
		protected override Size MeasureOverride(Size constraint)
		{
			_ContentPresenter.Measure(constraint);
			// The adorner takes the adorned element's size, so clipping (IsClipEnabled) matches
			// it. The presenter is still measured first so its DesiredSize is valid for the
			// fallback.
			if (AdornedElement != null)
				return AdornedElement.RenderSize;
			else
				return _ContentPresenter.DesiredSize;
		}
		
		protected override Size ArrangeOverride(Size finalSize)
		{
			// The presenter always fills the whole arranged area.
			_ContentPresenter.Arrange(new Rect(finalSize));
			return finalSize;
		}
		
		/// <summary>
		/// The index is not checked, because VisualChildrenCount reports exactly one child.
		/// </summary>
		protected override Visual GetVisualChild(int index)
		{
			return _ContentPresenter;
		}

		protected override int VisualChildrenCount
		{
			get { return 1; }
		}

		public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
		{
			GeneralTransformGroup result = new GeneralTransformGroup();
			// The offset is applied before the layer's own transform, so TopLeft (10,5) shifts the
			// feedback 10 right and 5 down in the adorned element's coordinates.
			result.Children.Add(new TranslateTransform(_TopLeft.X, _TopLeft.Y));
			result.Children.Add(base.GetDesiredTransform(transform));
			return result;
		}

		#endregion //Overrides
	}
}
