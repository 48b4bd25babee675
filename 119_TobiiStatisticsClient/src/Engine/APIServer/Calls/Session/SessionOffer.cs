/*
 * The offer sent before a session is uploaded, and its reply. UploadClient.Offer fills the request
 * from a session header and an entry count. UploadManager uploads only when the reply's Command is
 * Commands.Upload, and otherwise deletes the local file.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Session
{
    using Tobii.Statistics.Client.Utils.Network;
    using Newtonsoft.Json;

    public class SessionOfferIncoming : BaseIncoming
    {
        public Commands Command { get; set; }
    }

    public class SessionOffer : BaseOutgoing
    {
        public SessionOffer() : base("/session/offer") { }
        
        public string App { get; set; }

        public long Version { get; set; }

        public string UserID { get; set; }

        public int NumEntries { get; set; }

        public string MachineID { get; set; }
        
        public string SessionID { get; set; }

        public int SessionCount { get; set; }
    }
}
