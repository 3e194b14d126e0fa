using System;
using System.Collections.Generic;
using System.ComponentModel;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Assistant
{
    /// <summary>
    /// Represents a device, which is a representation of a physical TV card capable of recevining
    /// and/or recording TV.
    /// </summary>
    public interface IDevice : INotifyPropertyChanged, IComparable<IDevice>
    {
        /// <summary>
        /// Gets or sets the display name of the Device for the User Interface to present to
        /// the user.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Gets the driver name of this device.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the PVR id uniquely identifying this device.
        /// </summary>
        string PvrId { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Device"/> has a LNB (Low Noise 
        /// Blocker), which is a sign of that this device receives satellite TV.
        /// </summary>
        /// <value><c>true</c> if this instance has LNB; otherwise, <c>false</c>.</value>
        bool HasLNB { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Device"/> is available for use by the
        /// PvrManager
        /// </summary>
        /// <value><c>true</c> if [is available]; otherwise, <c>false</c>.</value>
        bool IsAvailable { get; }

        /// <summary>
        /// Gets the <see cref="List&lt;AntennaInput&gt;"/> that represents all the antenna inputs 
        /// this device supports.
        /// </summary>
        IAntennaInputCollection AntennaInputs { get; }

        /// <summary>
        /// Gets the <see cref="List&lt;AvInput&gt;"/> that lists the possible RCA inputs available 
        /// on this device.
        /// </summary>
        IAvInputCollection AvInputs { get; }

        /// <summary>
        /// Gets or sets the device config.
        /// </summary>
        /// <remarks>WARNING: only TVAssistant can set this property, and changes will only take effect 
        /// after a restart!</remarks>
        /// <value>The device config.</value>
        IDeviceConfig DeviceConfig { get; set; }
    }
}
