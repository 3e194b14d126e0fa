using System;
using WELTETIX.Misc.Media;

namespace WELTETIX.TV.Epg
{
  /// <summary>
  /// IEpgEvent interface.
  /// </summary>
  public interface IEpgEntry
  {
    /// <summary>
    /// Gets the unique Id of this object.
    /// </summary>
    Int64 Id { get; }

    /// <summary>
    /// Gets the unique Id of the EPG channel in which the event resides.
    /// </summary>
    Int64 EpgChannelId { get; }

    /// <summary>
    /// Gets the provider Id.
    /// </summary>
    Int32 ProviderId { get; }

    /// <summary>
    /// Gets the start time of the event.
    /// </summary>
    DateTime StartTime { get; }

    /// <summary>
    /// Gets the end time of the event.
    /// </summary>
    DateTime EndTime { get; }

    /// <summary>
    /// Gets the title of the event.
    /// </summary>
    String Title { get; }

    /// <summary>
    /// Gets teh short description of the event.
    /// </summary>
    String ShortDescription { get; }

    /// <summary>
    /// Gets the long description of the event.
    /// </summary>
    String LongDescription { get; }

    /// <summary>
    /// Gets the Genre of the event.
    /// </summary>
    Genre Genre { get; }

    /// <summary>
    /// Gets the paretnal control descriptor. which contains information regarding the event presentation.
    /// </summary>
    ParentalControlDescriptor ParentalControlDescriptor { get; }

    /// <summary>
    /// Gets the program info.
    /// </summary>
    ProgramInfo ProgramInfo { get; }

    /// <summary>
    /// Gets the editorial info.
    /// </summary>
    EditorialInfo EditorialInfo { get; }

    /// <summary>
    /// Gets the native attribute value.
    /// The format of the attribute value is provider-dependent.
    /// </summary>
    /// <param name="key">The key string.</param>
    /// <returns>Returns the native attribute value.</returns>
    object this[string key] { get; }
  }
}
