/*
 * Lays out children as a stack of overlapping cards, chosen by LayoutType: either offset
 * diagonally or rotated at random about a shared centre. Changing LayoutType invalidates both
 * measure and arrange. MeasureOverride sizes the panel to the largest child plus room for the
 * offsets or rotations. ArrangeOverride places children from the last one to the first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace WELTETIX.WPFCore
{
	/// <summary>
	/// 多元排列方式
	/// </summary>
	public class MultiLayoutPanel : Panel
	{
		/// <summary>
		/// 排列方式DependencyProperty
		/// </summary>
		public static readonly DependencyProperty LayoutTypeProperty =
			DependencyProperty.Register("LayoutType", typeof(LayoutType), typeof(MultiLayoutPanel),
			new FrameworkPropertyMetadata(LayoutType.Pile,
			FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
		
		#region public properties and depenency property
		
		/// <summary>
		/// 排列方式
		/// </summary>
		public LayoutType LayoutType
		{
			get { return (LayoutType)GetValue(LayoutTypeProperty); }
			set { SetValue(LayoutTypeProperty, value); }
		}
		#endregion public properties and depenency property

		/// <summary>
		/// Largest rotation in degrees either way for RandomPile; used both to size the panel and
		/// to draw the angles.
		/// </summary>
		private const double _cMaxRandomPileRotate = 15;
		/// <summary>
		/// Diagonal step between neighbouring children in Pile layout.
		/// </summary>
		private const double _PileOffsetX = 5.0;
		private const double _PileOffsetY = 5.0;

		#region protected override methods
		
		/// <summary>
		/// 獲取匡選大小
		/// </summary>
		/// <param name="constraint"></param>
		/// <returns></returns>
		protected override Size MeasureOverride(Size constraint)
		{
			UIElementCollection children = InternalChildren;
			ItemsControl iOwner = ItemsControl.GetItemsOwner(this);
			if (iOwner != null)
			{
				int itemCount = iOwner.Items.Count;				
			}
			Size availableSize = constraint;
			
			Size desired = new Size();
			// A LayoutType other than these two cases leaves the desired size at zero.
			switch (LayoutType)
			{
				case LayoutType.RandomPile:
					// Every child is measured against the full constraint. The base size is the
					// widest and the tallest child, not a sum.
					foreach (UIElement child in children)
					{
						child.Measure(availableSize);
						Size childDesiredSize = child.DesiredSize;
						desired.Width = System.Math.Max(desired.Width, childDesiredSize.Width);
						desired.Height = System.Math.Max(desired.Height, childDesiredSize.Height);
					}
					// Enlarges the size to fit a card of that size turned by plus and minus the
					// largest angle. Example: a 100x50 card gives 83.65x74.18 at +15 degrees and
					// 109.53x22.41 at -15 degrees, so the result is 109.53x74.18.
					if (children.Count > 1)
					{
						double halfSpan = desired.Width / 2;
						double vertHalfSpan = desired.Height / 2;
						double angle = (_cMaxRandomPileRotate * System.Math.PI / 180);
						double range = 2 * (System.Math.Cos(angle) * halfSpan - System.Math.Sin(angle) * vertHalfSpan);
						double vertRange = 2 * (System.Math.Sin(angle) * halfSpan + System.Math.Cos(angle) * vertHalfSpan);
						desired.Width = System.Math.Max(desired.Width, range);
						desired.Height = System.Math.Max(desired.Height, vertRange);

						range = 2 * (System.Math.Cos(-angle) * halfSpan - System.Math.Sin(-angle) * vertHalfSpan);
						vertRange = 2 * (System.Math.Sin(-angle) * halfSpan + System.Math.Cos(-angle) * vertHalfSpan);
						desired.Width = System.Math.Max(desired.Width, range);
						desired.Height = System.Math.Max(desired.Height, vertRange);
					}
					break;
				case LayoutType.Pile:
					foreach (UIElement child in children)
					{
						child.Measure(availableSize);
						Size childDesiredSize = child.DesiredSize;
						desired.Width = System.Math.Max(desired.Width, childDesiredSize.Width);
						desired.Height = System.Math.Max(desired.Height, childDesiredSize.Height);
					}
					// Each child after the first adds one offset step. Example: three children of
					// at most 100x50 give 110x60.
					if (children.Count > 1)
					{
						desired.Width += (children.Count - 1) * _PileOffsetX;
						desired.Height += (children.Count - 1) * _PileOffsetY;
					}
					break;
			}
			return (desired);
		}

		/// <summary>
		/// 在實際顯示的時候根据現在的位置放置控件, 不會改變原控件的大小
		/// </summary>
		/// <param name="finalSize"></param>
		/// <returns></returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			UIElementCollection children = Children;
			LayoutType layout = LayoutType;
			Rect rcClient = new Rect(0, 0, 0, 0);
			Point ptCenter = VisualObjectAlign.CenterPoint(finalSize);
			int childrenCount = children.Count;
			switch (layout)
			{
				case LayoutType.RandomPile:
					// A new generator on each arrange pass means the angles change whenever the
					// panel re-arranges.
					System.Random randomHelper = new System.Random();
					double rotate = 0.0;
					// Walking backwards gives the last child rotation 0. Each earlier child gets a
					// new whole-degree angle from -15 to 14, from Next(30) - 15.
					for (int index = childrenCount - 1; index >= 0; --index)
					{
						UIElement child = children[index];
						RotateTransform rotateElement = null;
						// A RotateTransform is kept as the first entry of the child's
						// TransformGroup and reused across passes. A RenderTransform that is not a
						// TransformGroup is replaced, and a group whose first entry is not a
						// rotation gets one inserted at the front.
						TransformGroup totalTransform = child.RenderTransform as TransformGroup;
						if (totalTransform == null)
						{
							totalTransform = new TransformGroup();
							rotateElement = new RotateTransform();
							// Rotation is about the child's centre.
							child.RenderTransformOrigin = new Point(0.5, 0.5);
							child.RenderTransform = totalTransform;
							totalTransform.Children.Add(rotateElement);
						}
						else
						{
							if (totalTransform.Children.Count > 0)
								rotateElement = totalTransform.Children[0] as RotateTransform;
							if (rotateElement == null)
							{
								rotateElement = new RotateTransform();
								totalTransform.Children.Insert(0, rotateElement);
							}
						}
						child.Arrange(VisualObjectAlign.CenterOverPoint(child.DesiredSize, ptCenter));
						rotateElement.Angle = rotate;
						rotate = randomHelper.Next(2 * (int)_cMaxRandomPileRotate) - _cMaxRandomPileRotate;
					}
					break;
				case LayoutType.Pile:
					// The last child sits at the origin and each earlier one is shifted another
					// 5,5, so the first child lands furthest down and right.
					Point ptLast = new Point(0, 0);
					for (int index = childrenCount - 1; index >= 0; index--)
					{
						UIElement child = children[index];
						child.Arrange(new Rect(ptLast, child.DesiredSize));
						ptLast.Offset(_PileOffsetX, _PileOffsetY);
					}
					break;
			}
			// Children are arranged at their desired sizes, while the panel always claims the
			// whole final size.
			return finalSize;
		}
		#endregion protected override methods
	}
}
