using System.Collections.Generic;

namespace WELTETIX.TV.Assistant
{
    public interface IDeviceCollection : IList<IDevice>
    {
        /// <summary>
        /// When developers require a new instance of a IDevice, this method should be
        /// called instead of directly calling the implementing class constructor.
        /// </summary>
        /// <returns>
        /// A <see cref="IDevice"/>
        /// </returns>
        IDevice CreateInstance();

        /// <summary>
        /// Looks up by PvrId, which uniquely identifies a device, unlike the editable DisplayName.
        /// </summary>
        IDevice FindDevice(string pvrId);
    }
}
