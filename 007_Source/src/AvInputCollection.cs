/*
 * Holds a device's audio/video inputs as a list, creates new inputs through an overridable factory
 * and finds them by input name.
 */
using System.Collections.Generic;

namespace WELTETIX.TV.Assistant
{
	public class AvInputCollection : List<IAvInput>, IAvInputCollection
	{
		#region Creatable virtuals
		public virtual IAvInput CreateInstance()
		{
			return new AvInput();
		}
		#endregion

		#region IAvInputCollection Member
		public IAvInput FindAvInput(string inputName)
		{
			foreach (IAvInput avinput in this)
			{
				// Only InputName is compared, so when two inputs share it across sources the first
				// one in the list is returned.
				if (avinput.InputName == inputName)
					return avinput;
			}
			return null;
		}
		#endregion
	}
}
