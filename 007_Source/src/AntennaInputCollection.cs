/*
 * Holds a device's antenna inputs as a list, creates new inputs through an overridable factory and
 * looks them up by name.
 */
using System.Collections.Generic;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Assistant
{
	public class AntennaInputCollection : List<IAntennaInput>, IAntennaInputCollection
	{
		#region Creatable virtuals

		public virtual IAntennaInput CreateInstance()
		{
			return new AntennaInput();
		}
		#endregion

		#region IAntennaInputCollection Member
		public IAntennaInput FindAntennaInput(string inputName)
		{
			foreach (IAntennaInput avinput in this)
			{
				// Exact, case-sensitive match; the first input with that Name wins, and null is
				// returned when none matches.
				if (avinput.Name == inputName)
					return avinput;
			}
			return null;
		}
		#endregion
	}
}
