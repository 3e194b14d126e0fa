/*
 * User record with a string id and a dictionary of keyed data.
 */
using System.Collections.Generic;

namespace WELTETIX.TV.Remoting
{
	public interface IRemoteUser
	{
		string Id { get; set; }
		IDictionary<string, object> Data { get; }
	}
}
