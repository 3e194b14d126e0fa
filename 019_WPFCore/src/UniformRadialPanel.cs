using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// A panel that positions its children in a circle or part of a circle,
    /// so every child is evenly positioned.
    /// </summary>
	public class UniformRadialPanel : Panel
	{
        #region Dependency properties
        /// <summary>
        /// The width and height for each child (see also IsUniformItemPositioning).
        /// </summary>
		public static readonly DependencyProperty ItemDimensionProperty = DependencyProperty.Register(
				"ItemDimension", typeof(double), typeof(UniformRadialPanel),
				new FrameworkPropertyMetadata(32.0, FrameworkPropertyMetadataOptions.AffectsMeasure, null, 
				new CoerceValueCallback(CoerceItemDimension)));
        /// <summary>
        /// The starting angle where an item is put (in degrees, measured counter-clockwise from the positive x-axis).
        /// </summary>
		public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(
				"StartAngle", typeof(double), typeof(UniformRadialPanel),
				new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure, null,
				new CoerceValueCallback(CoerceStartAngle)));
        /// <summary>
        /// The angle between the last item and the first (in degrees, measured counter-clockwise from the positive x-axis).
        /// If the angle is negative, the positioning goes in the opposite direction.
        /// </summary>
		public static readonly DependencyProperty TotalAngleProperty = DependencyProperty.Register(
				"TotalAngle", typeof(double), typeof(UniformRadialPanel),
				new FrameworkPropertyMetadata(360.0, FrameworkPropertyMetadataOptions.AffectsMeasure, null, 
				new CoerceValueCallback(CoerceTotalAngle)));
        /// <summary>
        /// The max radius of the radial panel. The full diameter of this panel is OuterRadius + ItemDimension.
        /// </summary>
		public static readonly DependencyProperty OuterRadiusProperty = DependencyProperty.Register(
				"OuterRadius", typeof(double), typeof(UniformRadialPanel),
				new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary>
        /// If true, then uniformly position each item.  If there are n items, then the item at the start and end are RingSpacing apart.  If false,
        /// then there are n-1 gaps of RingSpacing between the starting and ending items.  Irrelevant if there's only one item.
        /// </summary>
		public static readonly DependencyProperty IsUniformItemPositioningProperty = DependencyProperty.Register(
				"IsUniformItemPositioning", typeof(bool), typeof(UniformRadialPanel),
				new FrameworkPropertyMetadata(false,
				FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// Whether or not to position the panel so that bounding box of the content is cemtered.
        /// </summary>
		public static readonly DependencyProperty IsMinimizeBoundingBoxEnabledProperty = DependencyProperty.Register(
				"IsMinimizeBoundingBoxEnabled", typeof(bool), typeof(UniformRadialPanel),
				new FrameworkPropertyMetadata(false,
				FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
        #endregion
        /// <summary>
        /// The width and height of each item. Remember that it's really a cirlce,
        /// so you probably should use sin(angle between spins) * spin radius as your
        /// dimension setting in addition to allowing room for margin.
        /// </summary>
		[Category("Layout")]
		[TypeConverter(typeof(LengthConverter))]
		public double ItemDimension
		{
			get
			{
				return (double)GetValue(ItemDimensionProperty);
			}
			set
			{
				SetValue(ItemDimensionProperty, value);
			}
		}
        /// <summary>
        /// The starting angle where an item is put (in degrees, measured counter-clockwise from the positive x-axis).
        /// </summary>
		[Category("Layout")]
		public double StartAngle
		{
			get
			{
				return (double)GetValue(StartAngleProperty);
			}
			set
			{
				SetValue(StartAngleProperty, value);
			}
		}
        /// <summary>
        /// The angle between the last item and the first (in degrees, measured counter-clockwise from the positive x-axis).
        /// If the angle is negative, the positioning goes in the opposite direction.
        /// </summary>
		[Category("Layout")]
		public double TotalAngle
		{
			get
			{
				return (double)GetValue(TotalAngleProperty);
			}
			set
			{
				SetValue(TotalAngleProperty, value);
			}
		}
        /// <summary>
        /// The max radius of the radial panel. The full diameter of this panel is OuterRadius + ItemDimension.
        /// </summary>
		[Category("Layout")]
		[TypeConverter(typeof(LengthConverter))]
		public double OuterRadius
		{
			get
			{
				return (double)GetValue(OuterRadiusProperty);
			}
			set
			{
				SetValue(OuterRadiusProperty, value);
			}
		}
        /// <summary>
        /// If true, then uniformly position each item.  If there are n items, then the item at the start and end are RingSpacing apart.  If false,
        /// then there are n-1 gaps of RingSpacing between the starting and ending items.  Irrelevant if there's only one item.
        /// </summary>
		[Category("Layout")]
		public bool IsUniformItemPositioning
		{
			get
			{
				return (bool)GetValue(IsUniformItemPositioningProperty);
			}
			set
			{
				SetValue(IsUniformItemPositioningProperty, value);
			}
		}
        /// <summary>
        /// Whether or not to position the panel so that bounding box of the content is cemtered.
        /// </summary>
		[Category("Layout")]
		public bool IsMinimizeBoundingBoxEnabled
		{
			get
			{
				return (bool)GetValue(IsMinimizeBoundingBoxEnabledProperty);
			}
			set
			{
				SetValue(IsMinimizeBoundingBoxEnabledProperty, value);
			}
		}
		#region Layout overrides
        /// <summary>
        /// Measures the children and computes the radius and desired size.
        /// </summary>
        /// <param name="sizeAvailable"></param>
        /// <returns></returns>
		protected override Size MeasureOverride(Size sizeAvailable)
		{
			// With no children the size is 0, and the cached fields keep their previous values.
			if (InternalChildren.Count == 0)
			{
				return new Size(0,0);
			}
			double itemDimension = ItemDimension;
			m_NonCollapsedChildCount = 0;
			m_MaxDim = itemDimension;
			Size sizeForConstraint;
			// NaN (also what coercion makes of negative or infinite values) lets each child size
			// itself. The larger of any child's width or height becomes the square slot for all.
			if (double.IsNaN(itemDimension))
			{
				// We need to measure all the children to see how big the children want to be
				m_MaxDim = 0;
				sizeForConstraint = new Size(double.PositiveInfinity, double.PositiveInfinity);
				foreach (UIElement child in InternalChildren)
				{
					if (child.Visibility != Visibility.Collapsed)
					{
						child.Measure(sizeForConstraint);
						Size childDesiredSize = child.DesiredSize;
						m_MaxDim = Math.Max(m_MaxDim, childDesiredSize.Width);
						m_MaxDim = Math.Max(m_MaxDim, childDesiredSize.Height);
						m_NonCollapsedChildCount++;
					}
				}
			}
			else
			{
				// We can measure each children separately -- each is the same size
				sizeForConstraint = new Size(itemDimension, itemDimension);
				foreach (UIElement child in InternalChildren)
				{
					if (child.Visibility != Visibility.Collapsed)
					{
						child.Measure(sizeForConstraint);
						m_NonCollapsedChildCount++;
					}
				}
			}
			Size size;
			double outerRadius = OuterRadius;
			if (double.IsNaN(outerRadius))
			{
				// Compute as much radius as needed
				double totalAngleAbs = Math.Abs(TotalAngle);
				// Radius estimated from the space the items need along the arc, widened by the
				// fraction of a full circle used. For 8 items of 32 px over 360°: 8*32/(2π)*1.42 ≈
				// 57.9, size ≈ 147.7. Over 180° the radius doubles. A TotalAngle of 0 gives radius
				// 0, so all items stack on one spot.
				m_MidRadius = totalAngleAbs == 0 ? 0 : m_NonCollapsedChildCount * m_MaxDim / (2 * Math.PI) * 1.42 * 360 / totalAngleAbs;
				double tmp = 2*m_MidRadius + m_MaxDim;
				size = new Size(tmp, tmp);
			}
			else
			{
				// We have the max radius, but maybe we don't need it all
				m_MidRadius = outerRadius - m_MaxDim/2;
				size = new Size(2 * outerRadius, 2 * outerRadius);
			}
			if (IsMinimizeBoundingBoxEnabled)
			{
				size = GetBoundingBoxSize(m_MidRadius, StartAngle, TotalAngle, m_MaxDim, out m_Offset);		// side effect: sets m_Offset
			}
			else
			{
				// The circle centre sits at (radius, radius), so the leftmost and topmost item
				// corners touch 0.
				m_Offset = new Point(m_MidRadius, m_MidRadius);
			}
			return size;
		}
        /// <summary>
        /// Places the children along the circle.
        /// </summary>
        /// <param name="sizeFinal"></param>
        /// <returns></returns>
		protected override Size ArrangeOverride(Size sizeFinal)
		{
			// If there are no children, then we are empty
			if (InternalChildren.Count == 0)
			{
				return sizeFinal;
			}

			// Place all visible elements in circle: Express the required angle in radians.  We increment
			// the angle after each placement to determine where to place the next object.
			// We'd rather arrange our points starting from north, but instead we're starting from the x-axis.  So adjust for that.

			Size positionSize = new Size(m_MaxDim, m_MaxDim);		// every child is the same size
			// Sin is added to Y, which grows downward in WPF, so growing angles advance clockwise
			// on screen.
			double angle = (Math.PI / 180) * StartAngle; 	// convert to radians
			// Every child gets same angle between each child
            int childCount = m_NonCollapsedChildCount;
			double angleIncrement = 0;
			if (childCount > 0)
			{
				if (IsUniformItemPositioning)
				{
					// A single item is placed in the middle of the arc.
					if (childCount == 1)
					{
						angle += Math.PI / 180 * TotalAngle / 2;		// move to center
					}
					else
					{
						// n-1 gaps put the first and last items on the arc's ends, e.g. 5 items
						// over 180° are 45° apart.
						angleIncrement = Math.PI / 180 * TotalAngle / (childCount - 1);		// angle between each node
					}
				}
				else
				{
					// n gaps leave no item on the arc's end, so on a full circle the last item
					// does not land on the first. For 4 items over 360° they are 90° apart, the
					// last at 270°.
					angleIncrement = Math.PI / 180 * TotalAngle / childCount;		// angle between each node
				}
			}
			foreach (UIElement child in InternalChildren)
			{
				if (child.Visibility != Visibility.Collapsed)
				{
					// The circle point becomes the child's top-left corner, not its centre.
					Point currentPoint = new Point(Math.Cos(angle) * m_MidRadius, Math.Sin(angle) * m_MidRadius);
					currentPoint.Offset(m_Offset.X, m_Offset.Y);
					child.Arrange(new Rect(currentPoint, positionSize));
					angle += angleIncrement;
				}
			}

			return sizeFinal;
		}
		#endregion
		#region Dependency Property callbacks
        /// <summary>
        /// Coerces ItemDimension.
        /// </summary>
        private static object CoerceItemDimension(DependencyObject d, object baseValue)
        {
            // NaN stays NaN. Negative values and both infinities become NaN, meaning "size from
            // the children".
            double n = (double)baseValue;
            if (double.IsNaN(n))
            {
                return n;
            }
            else if (n >= 0 && !double.IsPositiveInfinity(n))
            {
                return n;
            }
            else
            {
                return double.NaN;
            }
        }
        /// <summary>
        /// Coerces TotalAngle.
        /// </summary>
        private static object CoerceTotalAngle(DependencyObject d, object baseValue)
        {
            double n = (double)baseValue;
            // Values are clamped to ±360. The sign keeps the direction.
            if (n > 360)
            {
                return 360.0;
            }
            if (n < -360)
            {
                return -360.0;
            }
            return n;
        }
        /// <summary>
        /// Coerces StartAngle.
        /// </summary>
        private static object CoerceStartAngle(DependencyObject d, object baseValue)
        {
            double n = (double)baseValue;
            // Only negatives are raised to 0. Values above 360 pass unchanged.
            if (n < 0)
            {
                return 0.0;
            }
            return baseValue;
        }
		#endregion
        #region Private stuff
        /// <summary>
        /// The maximum of all the children's widths or heights, depending on which is larger.
        /// </summary>
        private double m_MaxDim;
        /// <summary>
        /// The radius of a circle through the center of all the contents.
        /// </summary>
        private double m_MidRadius;
        /// <summary>
        /// If IsMinimizedBoundingBoxEnabled, the Offset is chosen so that the bounding box centers at (0,0).
        /// </summary>
        private Point m_Offset;
        /// <summary>
        /// The number of children that we actually are trying to arrange.
        /// </summary>
        private int m_NonCollapsedChildCount;
        #endregion

        #region Bounding box stuff
        private Size GetBoundingBoxSize(double radius, double startAngle, double totalAngle, double dim, out Point offset)
        {
	        double totalAngleAbs = Math.Abs(totalAngle);
	        
	        // Get quadrant of starting angle.  Quadrant can be 
	        // 3 2
	        // 0 1
	        int startingQuadrant = ((int)(startAngle/90))%4;
	        
	        // Get zone:  number of quadrant boundaries crossed strictly inside the arc
	        double beginAngle = totalAngle >= 0 ? startAngle : startAngle - totalAngleAbs;
	        double endAngle = totalAngle >= 0 ? startAngle + totalAngleAbs : startAngle;
	        // Counts the multiples of 90° lying strictly inside the arc. Start 30, total 45
	        // (30..75) gives 0. Start 30, total 100 (30..130) gives 1. An arc ending exactly on 90
	        // still gives 0.
	        int numQuadrants = Math.Max(0, (int)Math.Ceiling(endAngle / 90) - 1 - (int)Math.Floor(beginAngle / 90));
	          
	        // Compute bounding box based on zone
            Size size = new Size(2 * radius, 2 * radius);
            offset = new Point(radius, radius);
            switch (numQuadrants)
	        {
		        case 0:
			        // An arc inside one quadrant needs only a radius-by-radius box. The tables
			        // place the circle centre at a corner of it, depending on quadrant and
			        // direction.
			        size = new Size(radius, radius);
			        if (totalAngle >= 0)
			        {
				        offset.X = radius * offsets0x[startingQuadrant];
				        offset.Y = radius * offsets0y[startingQuadrant];
			        }
			        else
			        {
				        offset.X = radius * offsets0x_[startingQuadrant];
				        offset.Y = radius * offsets0y_[startingQuadrant];
			        }
			        break;
		        case 1:
			        if (totalAngle >= 0)
			        {
				        if ((startingQuadrant % 2) == 0)
				        {
					        size = new Size(2 * radius, radius);
				        }
				        else
				        {
					        size = new Size(radius, 2 * radius);
				        }
				        offset.X = radius * offsets1x[startingQuadrant];
				        offset.Y = radius * offsets1y[startingQuadrant];
			        }
			        else
			        {
				        if ((startingQuadrant % 2) == 0)
				        {
					        size = new Size(radius, 2 * radius);
				        }
				        else
				        {
					        size = new Size(2 * radius, radius);
				        }
				        offset.X = radius * offsets1x_[startingQuadrant];
				        offset.Y = radius * offsets1y_[startingQuadrant];
			        }
			        break;
		        default:
			        break;
	        }
            // One item size is added because positions mark the items' top-left corners.
            size.Width += dim;
            size.Height += dim;
            return size;
        }

        /// <summary>
        /// Indexed by starting quadrant. Multiplied by the radius, they give the circle centre
        /// inside the box. The underscore tables apply to negative TotalAngle.
        /// </summary>
        double[] offsets0x = {0, 1, 1, 0};
        double[] offsets0y = {0, 0, 1, 1};

        double[] offsets0x_ = {0, 0, 1, 1};
        double[] offsets0y_ = {1, 0, 0, 1};

        double[] offsets1x = {1, 1, 1, 0};
        double[] offsets1y = {0, 1, 1, 1};

        double[] offsets1x_ = {0, 1, 1, 1};
        double[] offsets1y_ = {1, 0, 1, 1};

        #endregion
    }
}
