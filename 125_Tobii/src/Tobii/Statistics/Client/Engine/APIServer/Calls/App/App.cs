/*
 * Request and reply types for the app administration calls on the API server. Each outgoing
 * command passes a caller Guid and a fixed path to AuthenticatedOutgoing, and its properties carry
 * the call's parameters. AppConfigure and AppDefine hold the same fields, with retention days and
 * sample size as strings. AppEntry, the element of the list reply, types Retentiondays as int and
 * Samplesize as float.
 */
using System.Collections.Generic;
using Tobii;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer.Calls.App
{
    public class AppConfigure : AuthenticatedOutgoing
    {
        public string App { get; set; }
        public string Retentiondays { get; set; }
        public string Samplesize { get; set; }
        public AppConfigure(System.Guid iam) : base(iam, "/app/configure") { }
    }

    public class AppDefine : AuthenticatedOutgoing
    {
        public string App { get; set; }
        public string Retentiondays { get; set; }
        public string Samplesize { get; set; }
        public AppDefine(System.Guid iam) : base(iam, "/app/define") { }
    }
        
    public class AppEntry
    {
        public string App { get; set; }
        public string Username { get; set; }
        public string Mail { get; set; }
        public int Retentiondays { get; set; }
        public float Samplesize { get; set; }
    }

    public class AppListIncoming : DataIncoming<List<AppEntry>> { }

    public class AppList : AuthenticatedOutgoing
    {
        public AppList(System.Guid iam) : base(iam, "/app/list") { }
    }

    public class AppUndefine : AuthenticatedOutgoing
    {
        public string App { get; set; }
        public AppUndefine(System.Guid iam) : base(iam, "/app/undefine") { }
    }
}
