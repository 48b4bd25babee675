using System;
using Tobii;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Session
{
    public class SessionExtractIncoming : BaseIncoming
    {
        /// <summary>
        /// This token can be passed to InfoAsync to follow the extraction.
        /// </summary>
        public string Token { get; set; }	// token that we can follow with other commands until "failed" or "ok"
        public string URL { get; set; }
    }
    
    public class SessionExtract : AuthenticatedOutgoing
    {
        public SessionExtract(System.Guid iam) : base(iam, "/session/extract") { }
        public string SessionID { get; set; }
    }
}
