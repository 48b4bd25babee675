/*
 * Unauthenticated call that fetches a user's journal by Userid. The reply is a list of
 * JournalEntry rows, each giving an event with its app, version, session ID, outcome and entry
 * count, and its Date as a long.
 */
using System.Collections.Generic;
using Tobii;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.User
{
    public class JournalEntry
    {
        public long Date { get; set; }
        public string Event { get; set; }
        public string App { get; set; }
        public int Version { get; set; }
        public string SessionID { get; set; }
        public string Outcome { get; set; }
        public int NumEntries { get; set; }
    }

    public class JournalIncoming : DataIncoming<List<JournalEntry>> { }

    public class Journal : BaseOutgoing
    {
        public Journal() : base("/user/journal") { }
        public string Userid { get; set; }
    }
}
