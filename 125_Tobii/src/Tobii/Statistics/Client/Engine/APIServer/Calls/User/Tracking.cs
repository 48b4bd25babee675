/*
 * Unauthenticated calls that configure, list and reset per-app tracking for a user.
 * TrackingConfigure sends Userid, App, an expiration time and a Trackstatus, whose values the
 * NEVER and ALWAYS constants name. TrackingList returns one TrackingListEntry per app holding the
 * same status and expiry strings, and TrackingReset names only the user and the app.
 */
using System.Collections.Generic;
using Tobii;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.User
{
    public class TrackingConfigure : BaseOutgoing
    {
        public const string NEVER = "never";
        public const string ALWAYS = "always";
        public TrackingConfigure() : base("/user/tracking/configure") { }
        public string Userid { get; set; }
        public string App { get; set; }
        public string Utcexpirationtime { get; set; }
        public string Trackstatus { get; set; }
    }

    public class TrackingListEntry
    {
        public string App { get; set; }
        public string Trackstatus { get; set; }
        public string Utcexpirationtime { get; set; }
    }

    public class TrackingListIncoming : DataIncoming<List<TrackingListEntry>> { }

    public class TrackingList : BaseOutgoing
    {
        public TrackingList() : base("/user/tracking/list") { }
        public string Userid { get; set; }
    }

    public class TrackingReset : BaseOutgoing
    {
        public TrackingReset() : base("/user/tracking/reset") { }
        public string Userid { get; set; }
        public string App { get; set; }
    }
}
