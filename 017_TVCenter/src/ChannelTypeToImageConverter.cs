/*
 * WPF value converter that maps a ChannelType to an icon. It loads one bitmap per known type from
 * the application's resources when the converter is built, and hands out that same instance on
 * every conversion.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using WELTETIX.TV.Channels;

namespace TvApp
{
    /// <summary>
    /// Summary description for ChannelTypeToImageConverter
    /// </summary>
    [ValueConversion(typeof(ChannelType), typeof(BitmapImage))]
    public class ChannelTypeToImageConverter : IValueConverter
    {
        /// <summary>
        /// Holds only the Tv and Radio images, so any other ChannelType has no entry.
        /// </summary>
        private Dictionary<ChannelType, BitmapImage> m_Images = new Dictionary<ChannelType,BitmapImage>();

        public ChannelTypeToImageConverter()
		{
            m_Images[ChannelType.Tv] = new BitmapImage(new Uri("pack://application:,,,/Images/ChannelTv.png"));
            m_Images[ChannelType.Radio] = new BitmapImage(new Uri("pack://application:,,,/Images/ChannelRadio.png"));
        }

        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is a direct cast, so a null or non-ChannelType value throws instead of yielding
            // no image.
            ChannelType channelType = (ChannelType)value;
            if (m_Images.ContainsKey(channelType))
            {
                return m_Images[channelType];
            }
            // A type without an entry shows no image.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion

    }
}
