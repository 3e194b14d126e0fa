/*
 * Read-only description of one selectable theme: an id for lookup and saving, a display name, and
 * a relative resource dictionary URI that is null for the built-in default.
 */
using System;
using System.Windows;

namespace WELTETIX.WPFCore
{
	//
	// Theme Description
	//
	public class ThemeDescription
	{
		public ThemeDescription(String id, String displayName, String uri)
		{
			m_Id = id;
			m_DisplayName = displayName;
			m_Uri = uri;
		}

		public String Id
		{
			get { return m_Id; }
		}

		public String DisplayName
		{
			get { return m_DisplayName; }
		}

		public String Uri
		{
			get { return m_Uri; }
		}

		// Variables
		private String m_Id;
		private String m_DisplayName;
		private String m_Uri;
	}
}
