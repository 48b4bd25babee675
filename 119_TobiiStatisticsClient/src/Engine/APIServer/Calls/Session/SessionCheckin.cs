/*
 * Check-in request built by BaserateClient.RegisterThisSession. It derives from BaseOutgoing with
 * no Guid; identifiers travel as strings and Version as a long.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Session
{
    using Tobii.Statistics.Client.Utils.Network;
    using System;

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
