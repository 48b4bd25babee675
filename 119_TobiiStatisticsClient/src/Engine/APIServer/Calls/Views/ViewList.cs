/*
 * Request for /view/list, which sends only its Guid, and the reply: a DataIncoming list of
 * ViewListEntry rows giving each view's app, name, interval, definer and definition.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Views
{
    using Tobii.Statistics.Client.Utils.Network;
    using System.Collections.Generic;
    using System;

    public class ViewListEntry
    {
        public string App { get; set; }

        public string Name { get; set; }

        public string Interval { get; set; }
        
        public string DefinedBy { get; set; }
        
        public string Definition { get; set; }
    }

    public class ViewListIncoming : DataIncoming<List<ViewListEntry>>
    { }

    public class ViewList : AuthenticatedOutgoing
    {
        public ViewList(Guid iam) : base(iam, "/view/list") { }
    }
}
