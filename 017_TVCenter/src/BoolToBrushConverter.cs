namespace TvApp
{
  #region Using directives

  using System;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Data;
  using System.Windows.Media;

  #endregion Using directives

  /// <summary>
  /// Helper class for converting a <see cref="bool"/> value to a <see cref="Brush"/>.
  /// </summary>
  public class BoolToBrushConverter : IValueConverter
  {
    #region Public properties

    /// <summary>
    /// Gets or sets the brush for <c>true</c>.
    /// </summary>
    /// <value>The brush for <c>true</c>.</value>
    public Brush BrushTrue { get; set; }

    /// <summary>
    /// Gets or sets the brush for <c>false</c>.
    /// </summary>
    /// <value>The brush for <c>false</c>.</value>
    public Brush BrushFalse { get; set; }

    #endregion Public properties

    #region IValueConverter Members

    /// <summary>
    /// Converts given value to a <see cref="Brush"/>.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture information.</param>
    /// <returns><see cref="BrushTrue"/> if value is <c>true</c>; otherwise <see cref="BrushFalse"/>.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The value must be a boxed bool: null or any other type makes the unboxing cast throw
      // instead of falling back to BrushFalse. A brush property left unset returns null, so the
      // target gets no brush.
      return (((bool)value) == false ? BrushFalse : BrushTrue);
    }

    /// <summary>
    /// Converts given <see cref="Brush"/> to a <see cref="bool"/>.
    /// Not implemented.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture information.</param>
    /// <returns>Never returns; always throws.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Use this converter only in one-way bindings, since any binding that pushes a target change
      // back to the source reaches this throw.
      throw new Exception("The method or operation is not implemented.");
    }

    #endregion IValueConverter Members
  }
}
