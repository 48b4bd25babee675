/*
 * Defines the messages for the blacklist API calls: add, remove and list requests, each built from
 * a Guid and a fixed path passed to AuthenticatedOutgoing, and the incoming list of entries.
 */
using System;
using System.Collections.Generic;
using Tobii.Statistics.Client.Utils.Network;

namespace Tobii.Statistics.Client.PCL.Engine.APIServer.Calls.Blacklist
{
    public class BlacklistRemove : AuthenticatedOutgoing
    {
        public BlacklistRemove(Guid iam)
            : base(iam, "/blacklist/remove")
        {
        }

        public String App { get; set; }
        public String Key { get; set; }
    }


    public class BlacklistAdd : AuthenticatedOutgoing
    {
        public BlacklistAdd(Guid iam)
            : base(iam, "/blacklist/add")
        {
        }
        public String App { get; set; }
        public String Key { get; set; }

    }

    public class BlacklistEntry
    {
        public String App { get; set; }
        public String Key { get; set; }
        public String DefinedBy { get; set; }
    }


    /// <summary>
    /// The list response wraps a list of BlacklistEntry through DataIncoming; each entry carries
    /// the same App and Key fields as the add and remove requests, plus DefinedBy.
    /// </summary>
    public class BlacklistIncoming : DataIncoming<List<BlacklistEntry>>
    {
    }

    public class BlacklistList : AuthenticatedOutgoing
    {
        public BlacklistList(Guid iam)
            : base(iam, "/blacklist/list")
        {
        }
    }
}
