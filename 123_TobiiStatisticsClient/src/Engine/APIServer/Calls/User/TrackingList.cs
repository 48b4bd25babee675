/*
 * Request for the "/user/tracking/list" path that sends only a user ID, plus TrackingListIncoming,
 * a DataIncoming that wraps a list of entries each holding an app, a tracking status and an
 * expiration time.
 */
using System.Collections.Generic;
using Tobii.Statistics.Client.Utils.Network;

namespace Tobii.Statistics.Client.Engine.APIServer.Calls.User
{
	public class TrackingListEntry
	{
		public string App { get; set; }
		public string Trackstatus { get; set; }
		public string Utcexpirationtime { get; set; }
	}

	public class TrackingListIncoming : DataIncoming<List<TrackingListEntry>> { }

	public class TrackingList : BaseOutgoing
	{
		public TrackingList()
			: base("/user/tracking/list")
		{
		}

		public string Userid { get; set; }
	}
}
