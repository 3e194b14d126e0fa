using System;
using System.Collections.Generic;

namespace WELTETIX.TV.Tasks
{
  /// <summary>
  /// Information returned by the method <see cref="TaskManager.Edit">Edit</see>.
  /// </summary>
  [Serializable]
  public class EditInfo : IEditInfo
  {
    #region IEditInfo Members

    /// <summary>
    /// Gets the id of the edited or added task.
    /// </summary>
    /// <value>The task id.</value>
    public long TaskId {get; internal set;}

    /// <summary>
    /// Gets the edit result.
    /// </summary>
    /// <value>The edit result.</value>
    public EditResult Result {get; internal set;}

    /// <summary>
    /// Gets the conflicts when the edit was unsuccessful because of a conflicting task.
    /// </summary>
    /// <value>The conflicts.</value>
    public IList<ITask> Conflicts {get; internal set;}

    #endregion
  }
}
