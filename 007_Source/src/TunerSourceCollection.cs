/*
 * Holds tuner sources and finds the first whose name matches exactly, or returns null.
 */
using System.Collections.Generic;
using Interop.TaldeVel;

namespace WELTETIX.TV.Assistant
{
	public class TunerSourceCollection : System.Collections.Generic.List<TunerSource>
	{
		public ITunerSource FindTunerSource(string name)
		{
			foreach (ITunerSource ts in this)
			{
				if (ts.Name == name)
					return ts;
			}
			return null;
		}
	}
}
