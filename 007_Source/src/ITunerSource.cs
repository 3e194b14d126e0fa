using System;
using System.Collections.Generic;
using Interop.TaldeVel;

namespace WELTETIX.TV.Assistant
{
    /// <summary>
    /// Comparable so tuner sources can be sorted; Name is an internal key, and the localized name
    /// is what users should see.
    /// </summary>
    public interface ITunerSource : IComparable<ITunerSource> 
    {
        /// <summary>
        /// Gets the TunerSource's name. This is not the localized name, and must not be presented
        /// to the user outside of logfiles.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }

        /// <summary>
        /// Gets a list of <see cref="_TunerType"/>.
        /// The tunertypes that this tunersource knows are implemented.
        /// This usually only returns one entry.
        /// </summary>
        /// <value>The tuner types.</value>
        IList<_TunerType> TunerTypes { get; }
    }
}
