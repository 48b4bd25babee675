/*
 * Shapes for the /user endpoints: a journal query plus the tracking list, configure and reset
 * calls. Every request here derives from BaseOutgoing with only a path and identifies the user
 * through a Userid string instead of a Guid. The list replies wrap JournalEntry or
 * TrackingListEntry rows in DataIncoming.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.User
{
    using Tobii.Statistics.Client.Utils.Network;
    using System;
    using Tobii.Statistics.Client.Utils;
    using System.Collections.Generic;

    public class JournalEntry
    {
        /// <summary>
        /// Date is a long, unlike the string expiration times used by the tracking types.
        /// </summary>
        public long Date { get; set; }

        public string Event { get; set; }

        public string App { get; set; }
        
        public int Version    { get; set; }

        public string SessionID { get; set; }

        public string Outcome { get; set; }
        
        public int NumEntries { get; set; }
    }
    
    public class JournalIncoming : DataIncoming<List<JournalEntry>>
    { }

    public class Journal : BaseOutgoing
    {
        public Journal() : base("/user/journal") { }

        public string Userid { get; set; }
    }


    public class TrackingConfigure : BaseOutgoing
    {
        public TrackingConfigure() : base("/user/tracking/configure") { }

        public string Userid { get; set; }

        public string App { get; set; }
        
        public string Utcexpirationtime { get; set; }
        
        public string Trackstatus       { get; set; }

        /// <summary>
        /// Candidate Trackstatus strings; Trackstatus itself is an unconstrained string.
        /// </summary>
        public const string NEVER       = "never";

        public const string ALWAYS      = "always";
    }


    public class TrackingListEntry
    {
        public string App { get; set; }

        public string Trackstatus { get; set; }

        public string Utcexpirationtime { get; set; }
    }

    public class TrackingListIncoming : DataIncoming<List<TrackingListEntry>>
    { }

    public class TrackingList : BaseOutgoing
    {
        public TrackingList() : base("/user/tracking/list") { }

        public string Userid { get; set; }
    }


    public class TrackingReset : BaseOutgoing
    {
        public TrackingReset() : base("/user/tracking/reset") { }

        public string Userid { get; set; }

        public string App { get; set; }
    }
}
