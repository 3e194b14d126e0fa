using System;
using System.Windows.Data;
using System.Globalization;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.WPFCore;
using WELTETIX.TV.Helper;
using WELTETIX.Translation;

namespace TvApp
{
   /// <summary>
   /// Value converter to convert a longitude into a displayable string.
   /// </summary>
   public class LongitudeValueConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // The unboxing cast throws InvalidCastException for null or for anything that is not a
         // boxed double.
         return AntennaHelper.Longitude2String((double)value);
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // These converters only work one way, so bindings that use them must not write values
         // back.
         throw new Exception("The method or operation is not implemented.");
      }
   }

   /// <summary>
   /// Value converter to convert a satellite info into a displayable string.
   /// </summary>
   public class SatelliteInfoValueConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // "as SatelliteInfo?" yields null for any other type, and the internal Convert then fails
         // when it reads Value.
         return Convert(value as SatelliteInfo?);
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new Exception("The method or operation is not implemented.");
      }

      /// <summary>
      /// The caller must pass a value: reading Value on an empty nullable throws
      /// InvalidOperationException.
      /// </summary>
      internal static string Convert(SatelliteInfo? si)
      {
         // A negative Id has no position, so its DisplayName is looked up as a translation key
         // instead of being shown with a longitude.
         if (si.Value.Id < 0)
            return Translator.Global.Localize(si.Value.DisplayName);

         string longitude = AntennaHelper.Longitude2String(si.Value.Longitude);
         // Produces "DisplayName (longitude)", with the longitude formatted by AntennaHelper.
         return string.Format("{0} ({1})", si.Value.DisplayName, longitude);
      }
   }

   /// <summary>
   /// Value converter to convert an object of type IDeviceChannel into a human understandable string.
   /// </summary>
   public class DeviceChannel2AntennaValueConverter : IValueConverter
   {
      #region Public methods
      /// <summary>
      /// Method used to convert iConfig antenna type/position into displayable strings
      /// </summary>
      /// <param name="value">An IDeviceChannel object</param>
      /// <param name="targetType">string</param>
      /// <param name="parameter">not used</param>
      /// <param name="culture">not used, language must be set in Translator</param>
      /// <returns>The string as it should be displayed</returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         IDeviceChannel device = value as IDeviceChannel;

         Interop.TaldeVel._AntennaType antennaType;
         int luaSatID, lngitude;

         if (device != null)
         {
            // Only the antenna type and satellite ID are used; the decoded longitude is ignored.
            WELTETIX.TV.Helper.AntennaHelper.DeserializeAntennaConfig(device.Antenna, out antennaType, out luaSatID, out lngitude);
            return Convert(device.TunerType, antennaType, luaSatID);
         }

         // A value that is not an IDeviceChannel, including null, shows the localized no-satellite
         // text.
         return Translator.Global.Localize("Settings.Hardware.NoSatellite");
      }

      internal static string Convert(Interop.TaldeVel._TunerType tunerType, Interop.TaldeVel._AntennaType antennaType, int satId)
      {
         // Satellite tuners show the satellite name, and all other tuners show the localized
         // antenna type.
         if (TunerHelper.IsSat(tunerType))
         {
            var si = AntennaHelper.GetSatelliteInfoFromId(satId);

            return SatelliteInfoValueConverter.Convert(si);
         }

         return TranslatorHelper.EnumGetValue(typeof(Interop.TaldeVel._AntennaType), antennaType);
      }

      /// <summary>
      /// NotImplemented
      /// </summary>
      /// <param name="value">n/a</param>
      /// <param name="targetType">n/a</param>
      /// <param name="parameter">n/a</param>
      /// <param name="culture">n/a</param>
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new Exception("The method or operation is not implemented.");
      }
      #endregion
   }

   /// <summary>
   /// Value converter to convert an object of type IAntennaConfig into a human understandable string.
   /// </summary>
   public class AntennaConfig2AntennaValueConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         IAntennaConfig config = value as IAntennaConfig;
         if (config == null)
            return Translator.Global.Localize("_AntennaType.anttypeUnknown");

         string tunerName = TranslatorHelper.EnumGetValue(typeof(Interop.TaldeVel._TunerType), config.TunerType);
         if (TunerHelper.IsSat(config.TunerType))
         {
            // A satellite tuner without an LNB shows the tuner name with the no-satellite text.
            if (config.Lnb != null)
            {
               int satId = config.Lnb.SatelliteId;
               var si = AntennaHelper.GetSatelliteInfoFromId(satId);
               return string.Format("{0} - {1}", tunerName, SatelliteInfoValueConverter.Convert(si));
            }
            return string.Format("{0} - {1}", tunerName, Translator.Global.Localize("Settings.Hardware.NoSatellite"));
         }

         // Non-satellite format is "tuner ( antenna )", with spaces inside the parentheses.
         return string.Format("{0} ( {1} )", tunerName, TranslatorHelper.EnumGetValue(typeof(Interop.TaldeVel._AntennaType), config.AntennaType));
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new Exception("The method or operation is not implemented.");
      }
   }

   /// <summary>
   /// Value converter returning the extended satellite name of an IDeviceChannel.
   /// </summary>
   public class DeviceChannel2AntennaExtValueConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         IDeviceChannel device = value as IDeviceChannel;

         Interop.TaldeVel._AntennaType antennaType;
         int satId, longitude;

         if (device != null)
         {
            AntennaHelper.DeserializeAntennaConfig(device.Antenna, out antennaType, out satId, out longitude);
            if (TunerHelper.IsSat(device.TunerType))
               return AntennaHelper.GetSatelliteInfoFromId(satId).Value.ExtendedName;
            // Non-satellite tuners return null, so the bound target shows no extended name.
            return null;
         }

         return null;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new Exception("The method or operation is not implemented.");
      }
   }
}
