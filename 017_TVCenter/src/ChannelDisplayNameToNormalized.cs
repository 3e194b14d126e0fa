/*
 * WPF value converter that turns a bound channel display name into its normalized form through
 * ChannelHelper, in one direction only.
 */
using System;
using WELTETIX.TV.Channels;
using System.Windows.Data;
using WELTETIX.TV.Helper;

namespace TvApp
{
    /// <summary>
    /// Summary description for ChannelDisplayNameToNormalized
    /// </summary>
    public class ChannelDisplayNameToNormalized : IValueConverter
    {
        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a string becomes null through the as cast, and that null is
            // passed on to GetNormalizedName.
            return ChannelHelper.GetNormalizedName(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is refused, so this converter only suits one-way bindings.
            throw new NotSupportedException();
        }
        #endregion

    }
}
