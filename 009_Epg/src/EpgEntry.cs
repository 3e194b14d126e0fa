/*
 * Holds one programme guide event, with its times, texts and classification data, plus a
 * string-keyed bag of extra values that is read publicly and written only from inside the
 * assembly.
 */
using System;
using System.Collections.Generic;
using WELTETIX.Misc.Media;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Epg;

namespace WELTETIX.TV.Epg
{
	public class EpgEntry : IEpgEntry
	{
		public long Id { get; internal set; }
		public long EpgChannelId { get; internal set; }
		public int ProviderId { get; internal set; }
		public DateTime StartTime { get; internal set; }
		public DateTime EndTime { get; internal set; }
		public TimeSpan Duration { get { return EndTime - StartTime; } }
		/// <summary>
		/// Returns the share of the event already elapsed, measured against the current UTC time,
		/// so StartTime is taken as UTC. The value is negative before the start and above 1 after
		/// the end. A zero duration gives infinity or NaN instead of an exception, because the
		/// division is done in doubles.
		/// </summary>
		public double Progress
		{
			get
			{
				TimeSpan elapsed = DateTime.UtcNow - StartTime;
				return (double) elapsed.Ticks / (double) Duration.Ticks;
			}
		}
		public string Title { get; internal set; }
		public string ShortDescription { get; internal set; }
		public string LongDescription { get; internal set; }
		public Genre Genre { get; internal set; }
		public ParentalControlDescriptor ParentalControlDescriptor { get; internal set; }
		public ProgramInfo ProgramInfo { get; internal set; }
		public EditorialInfo EditorialInfo { get; internal set; }

		/// <summary>
		/// Reading a key that was never set throws KeyNotFoundException, because the getter uses
		/// the dictionary indexer rather than TryGetValue.
		/// </summary>
		public object this[string key]
		{
			get
			{
				return m_Info[key];
			}
			internal set
			{
				m_Info[key] = value;
			}
		}

		/// <summary>
		/// The times are shown in local time, which matches StartTime and EndTime being stored as
		/// UTC.
		/// </summary>
		public override string ToString()
		{
			return String.Format(
				"{0} - {1} : {2}",
				StartTime.ToLocalTime().ToString("g"),
				EndTime.ToLocalTime().ToString("t"),
				Title);
		}

        private IDictionary<string, object> m_Info = new Dictionary<string, object>();
	}
}
