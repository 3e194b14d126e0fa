/*
 * Accepts text that parses as an Int32 within an inclusive minimum and maximum, and otherwise
 * rejects it with null error content.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace WELTETIX.WPFCore
{
    public class IntValidationRule : ValidationRule
    {
        private int m_MinValue;
        private int m_MaxValue;

        /// <summary>
        /// Uses the full Int32 range, so only parsing can fail.
        /// </summary>
        public IntValidationRule()
            : this(Int32.MinValue, Int32.MaxValue)
        { }

        public IntValidationRule(int minValue, int maxValue)
        {
            m_MinValue = minValue;
            m_MaxValue = maxValue;
        }

        public int MinValue
        {
            get { return m_MinValue; }
        }

        public int MaxValue
        {
            get { return m_MaxValue; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string strValue = (string)value;
            int intValue;

            // Empty text, non-digits and values beyond Int32 such as 3000000000 all fail here.
            if (!Int32.TryParse(strValue, out intValue)) {
                return new ValidationResult(false, null);
            }
            // Bounds are inclusive: with 1 and 10, "10" passes and "0" fails.
            if (intValue < m_MinValue) {
                return new ValidationResult(false, null);
            }
            if (intValue > m_MaxValue) {
                return new ValidationResult(false, null);
            }
            return new ValidationResult(true, null);
        }
    }
}
