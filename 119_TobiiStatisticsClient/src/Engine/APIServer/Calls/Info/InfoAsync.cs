namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Info
{
    using Tobii.Statistics.Client.Utils.Network;
    using System;

    /// <summary>
    /// Poll /info/async with the token from a started job until AsyncStatus equals COMPLETED.
    /// </summary>
    public class InfoAsyncIncoming : BaseIncoming
    {
        // Let the API place the query, and then you may asynchronously
        // poll this method and check if ASYNC_STATUS == {STARTED,COMPLETED}
        public const string STARTED = "started";

        public const string COMPLETED = "completed";

        public string LastUpdate { get; set; }

        public string AsyncStatus { get; set; }
        
        public string Message { get; set; }
    }

    public class InfoAsync : AuthenticatedOutgoing
    {
        public InfoAsync(Guid iam) : base(iam, "/info/async") { }
        
        public string Token { get; set; }
    }

    /// <summary>
    /// Server version, returned as a string.
    /// </summary>
    public class InfoVersionIncoming : BaseIncoming
    {
        public string Version { get; set; }
    }

    public class InfoVersion : BaseOutgoing
    {
        public InfoVersion() : base("/info/version") { }
    }
}
