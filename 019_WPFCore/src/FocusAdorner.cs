/*
 * Draws a marker over one UI element: a rectangle filled with its base color at 10% opacity, a
 * 1.5-wide border in that color, and a short Verdana label near the element's top-left corner. The
 * FocusAdornerType picks the color, the label and the label's offset. Hit testing is off, so the
 * marked element still gets mouse input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Annotations;
using System.Windows.Automation.Peers;

namespace WELTETIX.WPFCore
{
    class FocusAdorner : Adorner
    {
        #region private variables

        private Color m_BaseColor;
        private FormattedText m_Text;
        private double m_OffsetX = 0;
        /// <summary>
        /// With this default offset, the label sits 14 units above the element's top edge.
        /// </summary>
        private double m_OffsetY = -14;

        #endregion

        public FocusAdorner(UIElement adornedElement, FocusAdornerType type)
            : base(adornedElement)
        {
            IsHitTestVisible = false;

            string typeText = "";

            switch (type)
            {
                case FocusAdornerType.Focus:
                    m_BaseColor = Colors.Red;
                    typeText = "F";
                    break;
                case FocusAdornerType.FocusScope:
                    m_BaseColor = Colors.Blue;
                    typeText = "S";
                    // The scope label is drawn inside the element's corner instead of above it.
                    m_OffsetY = 0;
                    break;
                case FocusAdornerType.KeyboardFocus:
                    m_BaseColor = Colors.Gold;
                    typeText = "KF";
                    // Shifted 10 units to the right so it is not drawn over an "F" label when both
                    // mark the same element.
                    m_OffsetX = 10;
                    break;
                default:
                    break;
            }

            m_Text = new FormattedText(typeText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 10, new SolidColorBrush(m_BaseColor));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The rectangle covers the element's current RenderSize, starting at the element's own
            // origin.
            var renderRect = new Rect(AdornedElement.RenderSize);

            Brush backgroundBrush = new SolidColorBrush(m_BaseColor);
            backgroundBrush.Opacity = 0.1;
            Pen borderPen = new Pen(new SolidColorBrush(m_BaseColor), 1.5);

            // Background Fill
            drawingContext.DrawRectangle(backgroundBrush, borderPen, renderRect);

            Point textPosition = renderRect.TopLeft;
            textPosition.Offset(m_OffsetX, m_OffsetY);
            drawingContext.DrawText(m_Text, textPosition);
        }
    }
}
