using System;
using System.Collections.Generic;

namespace WELTETIX.TV.Tasks
{
	/// <summary>
	/// Start, end and duration are each settable yet describe one span; for example, 20:00 to 21:30
	/// is a 1:30 duration.
	/// </summary>
	public interface ITimeInformation
	{
		// begin and end of task (lead and trail times included)
		DateTime        StartTime { get; set; }
		DateTime        EndTime { get; set; }
		TimeSpan        Duration { get; set; }

		// scheduling of repetitive tasks
		bool            IsRecurrent { get; set; }
		RecurrenceMode  RecurrenceMode { get; set; }
		int             Interval { get; set; }
		DaysOfWeek      DaysOfWeek { get; set; }

		// expiration
		ExpireMode      ExpireMode { get; set; }
		DateTime        InitialStartTime { get; set; }
		DateTime        ExpireDate { get; set; }
		int             ExpireCount { get; set; }
		int             ExecutionCount { get; set; }

		/// <summary>
		/// The only read-only time value here; the recurrence and expiry fields are all settable.
		/// </summary>
		DateTime        LastExecutionTime { get; }   // last recording finished at this time point

		// get next occurence after start, but not later than end
		DateTime        GetNextExecutionTime(DateTime start);
		// get all occurences between start and end
		IList<DateTime> GetExecutionTimes(DateTime start, DateTime end);
		/// <summary>
		/// Get-only list, so skipped occurrences are added or removed through the list itself.
		/// </summary>
		IList<DateTime> SkipExecutionTimes { get; }
	}
}
