/*
 * Holds a margin and the horizontal and vertical alignments together as one value.
 */
using System.Windows;
using System.Windows.Controls;
namespace WELTETIX.WPFCore
{
internal struct LayoutInformation
{
  // ====================================
  // Fields.
  // ====================================
  public Thickness Margin;
  public HorizontalAlignment HorizontalAlignment;
  public VerticalAlignment VerticalAlignment;

  /// <summary>
  /// Copies each argument into its public field; the fields remain writable afterwards.
  /// </summary>
  public LayoutInformation(Thickness margin,
  HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
  {
    Margin = margin;
    HorizontalAlignment = horizontalAlignment;
    VerticalAlignment = verticalAlignment;
  }
}
}
