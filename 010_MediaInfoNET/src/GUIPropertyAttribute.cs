/*
 * Marks a property for display in the GUI. The optional flag makes it read-only and defaults to
 * false.
 */
using System;

namespace WELTETIX.BaseMedia
{
	[AttributeUsage(AttributeTargets.Property)]
	public class GUIPropertyAttribute : System.Attribute 
	{
	    private bool m_ReadOnly;

	    public GUIPropertyAttribute() 
	    {
			m_ReadOnly = false;
	    }

		public GUIPropertyAttribute(bool readOnly) 
		{
			m_ReadOnly = readOnly;
		}

	    public bool ReadOnly 
	    {
	        get { return m_ReadOnly; }
			set { m_ReadOnly = value; }
	    }
	}
}
