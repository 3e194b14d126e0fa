using System;
using System.Collections.Generic;
using System.ComponentModel;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Assistant
{
    /// <summary>
    /// An AV (RCA) input of a device, sortable through IComparable and reporting property changes
    /// through INotifyPropertyChanged.
    /// </summary>
    public interface IAvInput : INotifyPropertyChanged, IComparable<IAvInput>
    {
        /// <summary>
        /// Gets or sets the display name of the AVInput for the User Interface to present to
        /// the user.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Gets the input name of the AVInput.
        /// </summary>
        string InputName { get; }

        /// <summary>
        /// Gets the sourcename of the AVInput.
        /// </summary>
        string SourceName { get; }

        /// <summary>
        /// Gets the active audio input.
        /// </summary>
        string ActiveAudioInput { get; }

        /// <summary>
        /// Gets the audio inputs.
        /// </summary>
        IList<string> AudioInputs { get; }

        /// <summary>
        /// Gets or sets the AV input's configuration. 
        /// </summary>
        /// <value>The AV input config.</value>
        IInputConfig InputConfig { get; set; }
    }
}
