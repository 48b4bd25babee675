using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Ping
{
    /// <summary>
    /// Ping server with our token.
    /// </summary>
    public class Ping : BaseOutgoing
    {
        public Ping() : base("/ping") { }
    }
}
