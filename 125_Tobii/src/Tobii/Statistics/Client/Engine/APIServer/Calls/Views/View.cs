/*
 * Authenticated calls that define, delete, list, generate and query named views of an app's data.
 * ViewDefine sends a Definition and an Interval as strings, and ViewList replies with those fields
 * plus DefinedBy. ViewGenerate returns only a Token, while ViewQuery returns rows directly as
 * string-to-string dictionaries.
 */
using System.Collections.Generic;
using Tobii;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Views
{
    public class ViewDefine : AuthenticatedOutgoing
    {
        public ViewDefine(System.Guid iam) : base(iam, "/view/define") { }
        public string App { get; set; }
        public string Name { get; set; }
        public string Definition { get; set; }
        public string Interval { get; set; }
    }

    public class ViewDelete : AuthenticatedOutgoing
    {
        public ViewDelete(System.Guid iam) : base(iam, "/view/delete") { }
        public string App { get; set; }
        public string Name { get; set; }
    }

    public class ViewGenerateIncoming : BaseIncoming
    {
        public string Token { get; set; }
    }

    public class ViewGenerate : AuthenticatedOutgoing
    {
        public ViewGenerate(System.Guid iam) : base(iam, "/view/generate") { }
        public string App { get; set; }
        public string Name { get; set; }
    }
        
    public class ViewListEntry
    {
        public string App { get; set; }
        public string Name { get; set; }
        public string Interval { get; set; }
        public string DefinedBy { get; set; }
        public string Definition { get; set; }
    }

    public class ViewListIncoming : DataIncoming<List<ViewListEntry>> { }

    public class ViewList : AuthenticatedOutgoing
    {
        public ViewList(System.Guid iam) : base(iam, "/view/list") { }
    }

    public class ViewQueryIncoming : BaseIncoming
    {
        /// <summary>
        /// Data is a public field initialised to null rather than a property, so code reading a
        /// reply must handle null before iterating over it.
        /// </summary>
        public List<Dictionary<string, string>> Data = null;
    }

    public class ViewQuery : AuthenticatedOutgoing
    {
        public ViewQuery(System.Guid iam) : base(iam, "/view/query") { }
        public string App { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Where, Orderby and Limit all travel as strings, so Limit is not checked as a number on
        /// this side.
        /// </summary>
        public string Where { get; set; }
        public string Orderby { get; set; }
        public string Limit { get; set; }
    }
}
