using System.Collections.Generic;

namespace WELTETIX.TV.Assistant
{
    /// <summary>
    /// List of a device's antenna inputs; new members come from CreateInstance.
    /// </summary>
    public interface IAntennaInputCollection : IList<IAntennaInput>
    {
        /// <summary>
        /// When developers require a new instance of a IAntennaInput, this method should be
        /// called instead of directly calling the implementing class constructor.
        /// </summary>
        /// <returns>
        /// A <see cref="IAntennaInput"/>
        /// </returns>
        IAntennaInput CreateInstance();

        /// <summary>
        /// Looks up an antenna input by the given name.
        /// </summary>
        IAntennaInput FindAntennaInput(string antennaName);
    }
}
