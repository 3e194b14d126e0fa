/*
 * Names one tuner source and the tuner types it offers, and sorts sources by name with
 * culture-sensitive string comparison.
 */
using System;
using System.Collections.Generic;
using Interop.TaldeVel;

namespace WELTETIX.TV.Assistant
{
	public class TunerSource : ITunerSource, IComparable<ITunerSource>
	{
		#region private fields
		private string m_Name;
		private IList<Interop.TaldeVel._TunerType> m_TunerTypes = new List<Interop.TaldeVel._TunerType>();
		#endregion

		#region public properties
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		public IList<Interop.TaldeVel._TunerType> TunerTypes
		{
			get { return m_TunerTypes; }
			// Replaces the whole list rather than copying into it, so the caller's list object
			// becomes the one held here.
			set { m_TunerTypes = value; }
		}
		#endregion

		#region IComparable<ITunerSource> Members
		public int CompareTo(ITunerSource other)
		{
			return string.Compare(Name, other.Name);
		}
		#endregion
	}
}
