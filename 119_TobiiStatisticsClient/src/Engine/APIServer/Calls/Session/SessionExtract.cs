/*
 * Request for /session/extract, naming one session ID alongside a Guid, and its reply, which
 * carries a Token and a URL as strings.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Session
{
    using Tobii.Statistics.Client.Utils.Network;
    using System;

    public class SessionExtractIncoming : BaseIncoming
    {
        public string Token { get; set; }

        public string URL { get; set; }
    }

    public class SessionExtract : AuthenticatedOutgoing
    {
        public SessionExtract(Guid iam) : base(iam, "/session/extract") { }
        
        public string SessionID { get; set; }
    }
}
