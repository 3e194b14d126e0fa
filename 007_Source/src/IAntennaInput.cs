using System;
using System.Collections.Generic;
using System.ComponentModel;
using Interop.TaldeVel;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Assistant
{
    /// <summary>
    /// Represents a <see cref="IDevice"/>'s antenna input, which usually is a tuner but can also 
    /// be a card slot and such.
    /// </summary>
    public interface IAntennaInput : INotifyPropertyChanged, IComparable<IAntennaInput>
    {
        /// <summary>
        /// Gets or sets the display name of the AntennaInput for the User Interface to present to
        /// the user.
        /// </summary>
        string DisplayName { get; set;  }

        /// <summary>
        /// Gets the name of this antenna input.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AntennaInput"/> instance has amplifier.
        /// </summary>
        /// <value><c>true</c> if this instance has amplifier; otherwise, <c>false</c>.</value>
        bool HasAmplifier { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AntennaInput"/> instance has amplifier auto mode.
        /// </summary>
        /// <value>
        ///    <c>true</c> if this instance has amplifier auto mode; otherwise,
        ///    <c>false</c>.
        /// </value>
        bool HasAmplifierAutoMode { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AntennaInput"/> instance has antenna power.
        /// </summary>
        /// <value><c>true</c> if this instance has antenna power; otherwise, <c>false</c>.</value>
        bool HasAntennaPower { get; }

        /// <summary>
        /// Gets or sets the amplifier mode.
        /// </summary>
        /// <value>The amplifier mode.</value>
        AmplifierMode AmplifierMode { get; set; }

        /// <summary>
        /// Gets or sets a value indiciating whether the antenna will be powered with +5V or +12V.
        /// </summary>
        bool AntennaPower { get; set; }

        /// <summary>
        /// Gets a list of <see cref="_AntennaType"/> that indicate the type of antenna inputs that
        /// this Antenna Input supports.
        /// </summary>
        IList<_AntennaType> AntennaTypes { get; }

        /// <summary>
        /// Gets a list of TunerSources of this device. TunerSources effectively tell which
        /// modulation(s) the tuner supports.
        /// </summary>
        TunerSourceCollection TunerSources { get; }

        /// <summary>
        /// Gets or sets a <see cref="System.Collections.Generic.IList&lt;IAntennaConfig&gt;"/>.
        /// If you want to change the settings of this particular AntennaInput, you modify the 
        /// contents of the IAntennaConfig(s) and set it back using this property.
        /// </summary>
        IList<IAntennaConfig> AntennaConfigs { get; set; }
    }
}
