/*
 * Request for the "/user/tracking/configure" path that names a user, an app, a tracking status and
 * a UTC expiration time, all as strings; NEVER and ALWAYS hold two fixed strings.
 */
using Tobii.Statistics.Client.Utils.Network;

namespace Tobii.Statistics.Client.Engine.APIServer.Calls.User
{
	public class TrackingConfigure : BaseOutgoing
	{
		public const string NEVER = "never";
		public const string ALWAYS = "always";

		public TrackingConfigure()
			: base("/user/tracking/configure")
		{
		}

		public string Userid { get; set; }
		public string App { get; set; }
		public string Utcexpirationtime { get; set; }
		public string Trackstatus { get; set; }
	}
}
