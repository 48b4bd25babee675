/*
 * A /ping request with no fields; UploadClient.IsOnline treats an Ok reply as online.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Ping
{
    using Tobii.Statistics.Client.Utils.Network;

    public class Ping : BaseOutgoing
    {
        public Ping() : base("/ping") { }
    }
}
