/*
 * Validates a bound string as a time span: the text must match the pattern from
 * RegularExpression.CreateTimeSpan, is then converted with
 * TimeSpanToStringValueConverter.ConvertBack using the stored format, and must lie within the
 * inclusive range from MinDuration to MaxDuration. Range and format are fixed at construction; the
 * parameterless form allows zero up to TimeSpan.MaxValue with a null format.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace WELTETIX.WPFCore
{
	/// <summary>
	/// TimeSpan validation method.
	/// </summary>
    public class TimeSpanValidationRule : ValidationRule
    {
        #region Private Member Variable

        /// <summary>
        /// Read-only after construction; the properties below expose them without setters.
        /// </summary>
        private TimeSpan m_MinDuration;
        private TimeSpan m_MaxDuration;
        private string m_ConverterFormat;

        /// <summary>
        /// Built lazily on the first Validate call and reused afterwards.
        /// </summary>
        private Regex m_Regex;

        #endregion // Private Member Variable

        #region ~

		/// <summary>
		/// TimeSpanValidationRule instantiation.
		/// </summary>
        public TimeSpanValidationRule() : this(TimeSpan.Zero, TimeSpan.MaxValue, null) { }

		/// <summary>
		/// TimeSpanValidationRule instantiation.
		/// </summary>
        /// <param name="minDuration"></param>
        /// <param name="maxDuration"></param>
        /// <param name="converterFormat"></param>
        public TimeSpanValidationRule(TimeSpan minDuration, TimeSpan maxDuration, string converterFormat)
        {
            m_MinDuration = minDuration;
            m_MaxDuration = maxDuration;
            m_ConverterFormat = converterFormat;
        }

		#endregion // ~

		#region Dependency Property & CLR Property

		/// <summary>
		/// Gets the minimum duration.
		/// </summary>
		public TimeSpan MinDuration
		{
			get { return m_MinDuration; }
		}

		/// <summary>
		/// Gets the maximum duration.
		/// </summary>
		public TimeSpan MaxDuration
		{
			get { return m_MaxDuration; }
		}

		/// <summary>
		/// Gets the converter format.
		/// </summary>
		public string ConverterFormat
		{
			get { return m_ConverterFormat; }
		}

		#endregion // Dependency Property & CLR Property

		#region Event Method

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			string text = (string)value;

			if (m_Regex == null)
			{
				m_Regex = RegularExpression.CreateTimeSpan(true);
			}

			// 文字列の形式のチェック
			if (!m_Regex.IsMatch(text)) return new ValidationResult(false, null);

			// Conversion runs only after the pattern check, so ConvertBack sees only text in the
			// accepted shape.
			TimeSpan timeSpan = TimeSpanToStringValueConverter.ConvertBack(text, m_ConverterFormat);

			// 最小時間と比較
			if (timeSpan < m_MinDuration)
			{
				return new ValidationResult(false, null);
			}

			// 最大時間と比較
			if (timeSpan > m_MaxDuration)
			{
				// Both bounds are inclusive: with a one-hour maximum, 01:00:00 passes and 01:00:01
				// fails.
				return new ValidationResult(false, null);
			}

			// No error content is supplied in any result, so the rule reports only valid or
			// invalid.
			return new ValidationResult(true, null);
		}

		#endregion // Event Method
	}
}
