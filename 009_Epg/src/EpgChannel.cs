/*
 * Packs the three numeric parts of a broadcast channel address into one 64-bit EPG channel id, and
 * splits the id back into its parts. The parts sit 40, 20 and 0 bits up, and each getter masks 20
 * bits.
 */
using WELTETIX.TV.Channels;

namespace WELTETIX.TV.Epg
{
	public class EpgChannel : IEpgChannel
	{
		public long Id { get; internal set; }
		public int ProviderId { get; internal set; }
		public string DisplayName { get; internal set; }

		public int OriginalNetworkId { get; internal set; }
		public int TransportStreamId { get; internal set; }
		public int ServiceId { get; internal set; }

		public static long GetId(int originalNetworkId, int transportStreamId, int serviceId)
		{
			// Example: parts 1, 2 and 3 give (1<<40)|(2<<20)|3 = 1099513724931, and the three
			// getters return 1, 2 and 3 from it.
			return ((long) originalNetworkId << 40) |
				((long) transportStreamId << 20) |
				((uint) serviceId);
		}

		public static int GetOriginalNetworkId(long id)
		{
			return (int) ((id >> 40) & 0xFFFFFL);
		}

		public static int GetTransportStreamId(long id)
		{
			return (int) ((id >> 20) & 0xFFFFFL);
		}

		public static int GetServiceId(long id)
		{
			return (int) ((id) & 0xFFFFFL);
		}
	}
}
