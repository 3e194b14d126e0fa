using System;
using System.Collections.Generic;
using WELTETIX.TV.Events;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IInputConfigManager interface into the NPCTV input manager.
  /// </summary>
  public interface IInputConfigManager
  {
    /// <summary>
    /// Input changed event handler.
    /// </summary>
    event DataChangedEventHandler InputConfigChanged;

    /// <summary>
    /// Adds the specified input.
    /// </summary>
    /// <param name="inputConfig">The input to add.</param>
    void Add(IInputConfig inputConfig);

    /// <summary>
    /// Updates the specified input.
    /// </summary>
    /// <param name="input">The input to update.</param>
    void Update(IInputConfig input);

    /// <summary>
    /// Deletes the input with the specified Id.
    /// </summary>
    /// <param name="inputConfigId">The input configuration Id.</param>
    void Delete(int inputConfigId);

    /// <summary>
    /// Gets the input with the specified Id.
    /// </summary>
    /// <param name="InputConfigId">The Id of the input to retrieve.</param>
    /// <param name="inputConfigClass">The type of the input config instance.</param>
    /// <returns>Returns an instance of IInputConfig interface.</returns>
    IInputConfig Get(int InputConfigId, Type inputConfigClass);

    /// <summary>
    /// Gets a list of the configured inputs.
    /// Optionally a filter can be made to further specify the exact inputs to be retrieved.
    /// </summary>
    /// <param name="inputConfigList">A list of IInputConfig instances to be populated.</param>
    /// <param name="inputConfigClass">The type of the input config instance.</param>
    /// <param name="filter">The IInputConfigFilter instance.</param>
    void Get(IList<IInputConfig> inputConfigList, Type inputConfigClass, IInputConfigFilter filter);
  }
}
