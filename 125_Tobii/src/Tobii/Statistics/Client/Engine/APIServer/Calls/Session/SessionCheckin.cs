using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Session
{
    /// <summary>
    /// Register a session with Tobii Statistics API Server.
    /// 
    /// To be used when we can't use Baserate tracking to offer or submit a session.
    /// 
    /// This is "registered a base rate" and "registered a session" from baserate 
    /// code in original base rate analyzer.
    /// </summary>
    public class SessionCheckin : BaseOutgoing
    {
        public SessionCheckin() : base("/session/checkin") { }

        public string App { get; set; }
        public long Version { get; set; }
        public string UserID { get; set; }
        public string MachineID { get; set; }
        public string SessionID { get; set; }
    }
}
