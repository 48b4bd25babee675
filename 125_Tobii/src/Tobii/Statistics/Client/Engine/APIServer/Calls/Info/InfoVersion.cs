/*
 * Unauthenticated call asking the server for its version; the reply carries it as a string.
 */
using System;
using Tobii;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Info
{
    public class InfoVersionIncoming : BaseIncoming
    {
        public string Version { get; set; }
    }

    public class InfoVersion : BaseOutgoing
    {
        public InfoVersion() : base("/info/version") { }
    }
}
