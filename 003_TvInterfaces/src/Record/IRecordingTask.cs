/*
 * A TV task that also carries recording settings.
 */
using WELTETIX.TV.Tasks;

namespace WELTETIX.TV.Record
{
  public interface IRecordingTask : ITvTask
  {
    IRecordingSettings  Settings { get; set; }
  }
}
