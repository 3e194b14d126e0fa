using System.Collections.Generic;

namespace WELTETIX.TV.Assistant
{
    /// <summary>
    /// List of a device's AV inputs; new members come from CreateInstance.
    /// </summary>
    public interface IAvInputCollection : IList<IAvInput>
    {
        /// <summary>
        /// When developers require a new instance of a IAvInput, this method should be
        /// called instead of directly calling the implementing class constructor.
        /// </summary>
        /// <returns>
        /// A <see cref="IAvInput"/>
        /// </returns>
        IAvInput CreateInstance();

        /// <summary>
        /// The key is an input name, not the editable DisplayName.
        /// </summary>
        IAvInput FindAvInput(string inputName);
    }
}
