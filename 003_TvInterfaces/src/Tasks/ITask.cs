/*
 * ITask is the public view of a scheduled task. It adds identity, names, shutdown type and flags
 * to its time information, with progress, result and state read-only. ITaskInternal makes the id,
 * result and state settable, and adds XML serialization, copying from another task, Prepare, Run
 * and Stop, and a StateChanged event.
 */
using WELTETIX.Misc.Util;
using WELTETIX.TV.Record;

namespace WELTETIX.TV.Tasks
{
  public interface ITask : ITimeInformation
  {
    long                    Id { get; }
    string                  DisplayName { get; set; }
    string                  Description { get; set; }
    ShutdownType            ShutdownType { get; set; }
    TaskFlags               Flags { get; set; }
    double                  Progress { get; }
    TaskResult              Result { get; }
    TaskState               State { get; }
  }

  public interface ITaskInternal
  {
    long                    Id  { get; set; }
    bool                    IsValid { get; }

    void                    Serialize(System.Xml.XmlWriter writer);
    void                    Deserialize(System.Xml.XmlReader reader);
    
    void                    CopyFrom(ITask other, bool bStayInSync);

    void                    Prepare();
    void                    Run();
    void                    Stop();

    TaskResult              Result { get; set; }
    TaskState               State { get; set; }

		event EventHandlerT<ITask> StateChanged;
  }
}
