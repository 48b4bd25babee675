/*
 * Offer sent before a session is uploaded, without authentication, describing its app, version,
 * IDs, entry count and session count. UploadManager uploads the session only when the reply's
 * Command is Upload and deletes it otherwise.
 */
using Tobii;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Session
{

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
