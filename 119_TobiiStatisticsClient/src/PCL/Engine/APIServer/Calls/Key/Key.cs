/*
 * Message shapes for the key calls: add, update, remove and list requests, each bound to its path
 * and built from a Guid passed to the base. Also defines the key entry and the incoming type whose
 * data is a list of key entries.
 */
using System;
using System.Collections.Generic;
using Tobii.Statistics.Client.Utils.Network;

namespace Tobii.Statistics.Client.PCL.Engine.APIServer.Calls.Key
{
    public class KeyAdd : AuthenticatedOutgoing
    {
        public String Key { get; set; }
        public String Description { get; set; }
        public string Arguments { get; set; }

        public KeyAdd(Guid iam) : base(iam, "/key/add")
        {
        }
    }

    public class KeyEntry
    {
        public string Key { get; set; }
        public string Description { get; set; }
    }

    public class KeyIncoming : DataIncoming<List<KeyEntry>>
    {
    }

    public class KeyList : AuthenticatedOutgoing
    {
        public KeyList(Guid iam) : base(iam, "/key/list")
        {
        }
    }

    public class KeyRemove : AuthenticatedOutgoing
    {
        public String Key { get; set; }

        public KeyRemove(Guid iam) : base(iam, "/key/remove")
        {
        }
    }

    /// <summary>
    /// Carries the same fields as KeyAdd; only the path differs.
    /// </summary>
    public class KeyUpdate : AuthenticatedOutgoing
    {
        public KeyUpdate(Guid iam) : base(iam, "/key/update")
        {
        }

        public String Key { get; set; }
        public String Description { get; set; }
        public string Arguments { get; set; }
    }
}
