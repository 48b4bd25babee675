/*
 * Message shapes for the blacklist calls: add, remove and list requests, each bound to its path
 * and built from a Guid passed to the base. Also defines the entry shape and the incoming type
 * whose data is a list of those entries.
 */
using System;
using System.Collections.Generic;
using Tobii.Statistics.Client.Utils.Network;

namespace Tobii.Statistics.Client.PCL.Engine.APIServer.Calls.Blacklist
{
    public class BlacklistRemove : AuthenticatedOutgoing
    {
        public string App { get; set; }
        public string Key { get; set; }

        public BlacklistRemove(Guid iam) : base(iam, "/blacklist/remove")
        {
        }
    }

    public class BlacklistAdd : AuthenticatedOutgoing
    {
        public string App { get; set; }
        public string Key { get; set; }

        public BlacklistAdd(Guid iam) : base(iam, "/blacklist/add")
        {
        }
    }

    public class BlacklistEntry
    {
        public string App { get; set; }
        public string Key { get; set; }
        public string DefinedBy { get; set; }
    }

    public class BlacklistIncoming : DataIncoming<List<BlacklistEntry>>
    {
    }

    public class BlacklistList : AuthenticatedOutgoing
    {
        public BlacklistList(Guid iam) : base(iam, "/blacklist/list")
        {
        }
    }
}
