/*
 * Repeatable assembly-level attribute that declares one theme; ThemeManager turns each instance
 * into a ThemeDescription.
 */
using System;

namespace WELTETIX.WPFCore
{
	//
	// Theme description
	//
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class ThemeDescriptionAttribute : Attribute
	{
		public String Id
		{
			get;
			set;
		}
		public String DisplayName
		{
			get;
			set;
		}
		public String Uri
		{
			get;
			set;
		}
	}
}
