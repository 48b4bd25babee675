/*
 * Authenticated call that asks the server about an asynchronous job identified by Token. The reply
 * carries AsyncStatus, whose values the constants name "started" and "completed", plus LastUpdate
 * and Message strings.
 */
using System;
using Tobii;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Info
{
    public class InfoAsyncIncoming : BaseIncoming
    {
        public const string STARTED = "started";
        public const string COMPLETED = "completed";
        public string LastUpdate { get; set; }
        public string AsyncStatus { get; set; }
        public string Message { get; set; }
    }

    public class InfoAsync : AuthenticatedOutgoing
    {
        public InfoAsync(System.Guid iam) : base(iam, "/info/async") { }
        public string Token { get; set; }
    }
}
