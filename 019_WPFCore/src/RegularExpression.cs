using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace WELTETIX.WPFCore
{
	///<summary>
	///Helper-Class for Regular Expressions used in the Attached Behaviors
	///</summary>
	public static class RegularExpression
	{
		/// <summary>
		/// IgnorePatternWhitespace is required because the CreateTimeSpan patterns put spaces
		/// around |, which would otherwise have to match literally. Only CreateTimeSpan uses these
		/// options.
		/// </summary>
		static RegexOptions s_DefaultOptions = RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase;

		///<summary>
		///RegEx for a Key with only lower-case Characters, which can be used for the TextboxBaseInputBehavior
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyLowerCaseLetters()
		{
			// Because of ^, $ and +, the whole text must consist of allowed characters, and an
			// empty string never matches. Every CreateKey pattern has this shape.
			return new Regex("^([a-z]+)$");
		}

		///<summary>
		///RegEx for a Key with only upper-case Characters, which can be used for the TextboxBaseInputBehavior
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyUpperCaseLetters()
		{
			return new Regex("^([A-Z]+)$");
		}

		///<summary>
		///RegEx for a Key with only the Characters a-z and A-Z, which can be used for the TextboxBaseInputBehavior
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyLetters()
		{
			return new Regex("^([a-zA-Z]+)$");
		}

		///<summary>
		///RegEx for a Key with only digits (no symbols at all), which can be used for the TextboxBaseInputBehavior
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyDigits()
		{
			return new Regex("^([0-9]+)$");
		}

		///<summary>
		///RegEx for a Key with Characters a-z, A-Z and digits, which can be used for the TextboxBaseInputBehavior
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyAlphaNumeric()
		{
			return new Regex("^([a-zA-Z0-9]+)$");
		}

		///<summary>
		///RegEx for a Key input for an E-Mail, which can be used for the TextboxBaseInputBehavior
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyEmail()
		{
			return new Regex(@"^([a-zA-Z0-9@._%+-]+)$");
		}

		///<summary>
		///RegEx for a Key input for a filename (could not be used to get a full path), which can be used for the TextboxBaseInputBehavior
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyFileName()
		{
			// The hyphen stays literal only because it is last in the class. Adding characters
			// after it would turn it into a range.
			return new Regex("^([a-zA-Z0-9_+!$%#'´`(){},;-]+)$");
			//Invalid Filename Chars: \ / : * ? " < >
		}
		
		///<summary>
		///RegEx for a Key with only digits (no symbols at all but decimal separator), which can be used for the TextboxBaseInputBehavior
		///The decimal separator is resolved from the CurrentCulture
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyNumeric()
		{
			return CreateKeyNumeric(CultureInfo.CurrentCulture);
		}

		///<summary>
		///RegEx for a Key with only digits (no symbols at all but decimal separator), which can be used for the TextboxBaseInputBehavior
		///The decimal separator is resolved from the passed cultureInfo
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyNumeric(CultureInfo cultureInfo)
		{
			if (cultureInfo == null)
				cultureInfo = CultureInfo.CurrentCulture;

			// The separator goes into the character class unchanged: en-US gives ^([0-9.]+)$ and
			// de-DE gives ^([0-9,]+)$.
			return new Regex("^([0-9" + cultureInfo.NumberFormat.NumberDecimalSeparator + "]+)$");
		}

		///<summary>
		///RegEx for a Key input for an TimeSpan, which can be used for the TextboxBaseInputBehavior
		///The time-separator and the am/pm-designator is resolved from the CurrentCulture
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyTimeSpan()
		{
			return CreateKeyTimeSpan(CultureInfo.CurrentCulture);
		}

		///<summary>
		///RegEx for a Key input for an TimeSpan, which can be used for the TextboxBaseInputBehavior
		///The time-separator and the am/pm-designator is resolved from the passed cultureInfo
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyTimeSpan(CultureInfo cultureInfo)
		{
			if (cultureInfo == null)
				cultureInfo = CultureInfo.CurrentCulture;

			string timeSeparator = cultureInfo.DateTimeFormat.TimeSeparator;
			// Designators add single letters to the class, not whole words. en-US AM/PM gives
			// "ampmAMPM", so those letters are accepted in any order, and "mm" passes as well.
			string amPmDesignators = cultureInfo.DateTimeFormat.AMDesignator.ToLower() + cultureInfo.DateTimeFormat.PMDesignator.ToLower() + cultureInfo.DateTimeFormat.AMDesignator.ToUpper() + cultureInfo.DateTimeFormat.PMDesignator.ToUpper();
			return new Regex("^([0-9" + timeSeparator + amPmDesignators + "]+)$");
		}

		///<summary>
		///RegEx for a Key input for an DateTime, which can be used for the TextboxBaseInputBehavior
		///The date- and time-separator and the am/pm-designator is resolved from the CurrentCulture
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyDateTime()
		{
			return CreateKeyDateTime(CultureInfo.CurrentCulture);
		}

		///<summary>
		///RegEx for a Key input for a DateTime, which can be used for the TextboxBaseInputBehavior
		///The date- and time-separator and the am/pm-designator is resolved from the passed cultureInfo
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateKeyDateTime(CultureInfo cultureInfo)
		{
			if (cultureInfo == null)
				cultureInfo = CultureInfo.CurrentCulture;

			string separators = cultureInfo.DateTimeFormat.DateSeparator + cultureInfo.DateTimeFormat.TimeSeparator;
			// Same as CreateKeyTimeSpan plus the date separator. For en-US the class becomes
			// 0-9/:ampmAMPM.
			string amPmDesignators = cultureInfo.DateTimeFormat.AMDesignator.ToLower() + cultureInfo.DateTimeFormat.PMDesignator.ToLower() + cultureInfo.DateTimeFormat.AMDesignator.ToUpper() + cultureInfo.DateTimeFormat.PMDesignator.ToUpper();
			return new Regex("^([0-9" + separators + amPmDesignators + "]+)$");
		}

		///<summary>
		///RegEx for a Key with only specified allowed Characters, which can be used for the TextboxBaseInputBehavior
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		///<param name="allowedCharacters">Characters which only should be allowed to input into textbox</param>
		public static Regex CreateKeyCharacters(string allowedCharacters)
		{
			// Escape covers \, ] and ^, which are special inside a character class. The hyphen is
			// escaped here because Escape leaves it alone. "a-z" gives ^([a\-z]+)$, which accepts
			// only a, - and z.
			return new Regex("^([" + RegularExpression.Escape(allowedCharacters).Replace("-", "\\-") + "]+)$");
		}

		///<summary>
		///RegEx for a TimeSpan
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		///<param name="allowExtendedNumbers">
		///True:	Allows TimeSpan in the format of hh:mm:ss, mm:ss or ss with one or two digits per part.
		///False:	Allows only TimeSpan in format hh:mm:ss or mm:ss, with minutes and seconds from 00 to 59.
		///</param>
		public static Regex CreateTimeSpan(bool allowExtendedNumbers)
		{
			// The alternatives are separated by a whitespace-padded |, and IgnorePatternWhitespace
			// ignores that whitespace. Group names repeat, so Groups["Hour"].Success is false when
			// only mm:ss or ss matched. Extended mode accepts "1:5:9" and "99" with no range
			// limits. Strict mode accepts "7:05:09" but not "5:9" or bare seconds.
			if (allowExtendedNumbers)
				return new Regex(@"^(?:(?<Hour>\d{1,2}):(?<Minutes>\d{1,2}):(?<Seconds>\d{1,2}) | (?<Minutes>\d{1,2}):(?<Seconds>\d{1,2}) | (?<Seconds>\d{1,2}))$",
					s_DefaultOptions);
			else
				return new Regex(@"^(?:(?<Hour>\d{1,2}):(?<Minutes>[0-5]\d):(?<Seconds>[0-5]\d) | (?<Minutes>[0-5]\d):(?<Seconds>[0-5]\d))$",
					s_DefaultOptions);
		}

		///<summary>
		///RegEx for an E-Mail
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateEmail()
		{
			return new Regex(@"^([A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,6})$", RegexOptions.IgnoreCase);
		}
		
		///<summary>
		///RegEx for digits
		///</summary>
		///<returns>Returns a new Instance of the Regex</returns>
		public static Regex CreateDigits(int numberOfDigits)
		{
			// Doubled braces come out literal from String.Format, so 4 gives ^([0-9]{4})$.
			return new Regex(String.Format("^([0-9]{{{0}}})$", numberOfDigits));
		}
		
		///<summary>
		///Escapes regular expression constructs. (\,.,^,$,+,|,{},[],(),*,?)
		///</summary>
		public static string Escape(string text)
		{
			// Backslashes must be doubled first. If this ran later, the backslashes just added for
			// other characters would be doubled too, and "." would end up as a doubled backslash
			// before the dot. The hyphen is not escaped here. A null text throws.
			text = text.Replace("\\", "\\\\");
			text = text.Replace(".", "\\.");
			text = text.Replace("^", "\\^");
			text = text.Replace("$", "\\$");
			text = text.Replace("+", "\\+");
			text = text.Replace("|", "\\|");
			text = text.Replace("{", "\\{");
			text = text.Replace("}", "\\}");
			text = text.Replace("[", "\\[");
			text = text.Replace("]", "\\]");
			text = text.Replace("(", "\\(");
			text = text.Replace(")", "\\)");
			text = text.Replace("*", "\\*");
			text = text.Replace("?", "\\?");
			return text;
		}
	}
}
