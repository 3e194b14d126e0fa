/*
 * Formats values for display through the global translator. Enum members go by translation key,
 * and rates are scaled by a divisor with a metric prefix in the translator's culture. Durations
 * are shown as total hours plus minutes and seconds.
 */
using System;
using System.Globalization;

namespace WELTETIX.Translation
{
    public static class TranslatorHelper
    {
        /// <summary>The text of an enum value, key "&lt;EnumType&gt;.&lt;Member&gt;"; the member name when no table has it.</summary>
        public static string EnumGetValue(Type type, object value)
        {
            return Translator.Global.Localize(type.Name + "." + (Enum.GetName(type, value) ?? Convert.ToString(value)), LocalizeFailedMode.ReturnNameOnly);
        }

        public static string Bitrate2String(long bitsPerSecond, string format, long divisor)
        {
            return Scaled(bitsPerSecond, format, divisor, "bit/s");
        }

        public static string Samplerate2String(long hertz, string format, long divisor)
        {
            return Scaled(hertz, format, divisor, "Hz");
        }

        static string Scaled(long value, string format, long divisor, string unit)
        {
            // The prefix depends on the divisor alone. Bitrate2String(128000, "0", 1000) gives
            // "128 kbit/s", and a divisor of 1024 still gives k.
            string prefix = divisor >= 1000000000L ? "G" : divisor >= 1000000L ? "M" : divisor >= 1000L ? "k" : "";
            return ((double)value / divisor).ToString(format, Translator.Global.CurrentCulture) + " " + prefix + unit;
        }

        /// <summary>h:mm:ss</summary>
        public static string Duration2String(TimeSpan duration)
        {
            // Hours do not wrap at 24, so 26 h 5 min 7 s becomes 26:05:07.
            return string.Format("{0}:{1:mm\\:ss}", (int)duration.TotalHours, duration);
        }

        public static bool IsValidLanguage(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            try
            {
                // An unknown name raises CultureNotFoundException, which derives from
                // ArgumentException and so yields false.
                new CultureInfo(name);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
