/*
 * Request for /view/query naming an app and a view, with Where, Orderby and Limit as raw strings.
 * The reply's public Data field holds the rows as dictionaries from column name to string.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Views
{
    using Tobii.Statistics.Client.Utils.Network;
    using System;
    using System.Collections.Generic;

    public class ViewQueryIncoming : BaseIncoming
    {
        public List<Dictionary<string, string>> Data;
    }

    public class ViewQuery : AuthenticatedOutgoing
    {
        public ViewQuery(Guid iam) : base(iam, "/view/query") { }

        public string App { get; set; }

        public string Name { get; set; }
        
        public string Where { get; set; }
        
        public string Orderby { get; set; }
        
        public string Limit { get; set; }
    }
}
