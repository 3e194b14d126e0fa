/*
 * The outcome of a task edit: the task id, the EditResult and the tasks in conflict.
 */
using System.Collections.Generic;

namespace WELTETIX.TV.Tasks
{
	public interface IEditInfo
  {
    long                TaskId { get; }
    EditResult          Result { get; }
    IList<ITask>        Conflicts { get; }
  }
}
