/*
 * Request and reply shapes for the /app endpoints. Each request type passes a Guid and its fixed
 * path to AuthenticatedOutgoing and adds only its own fields. Retention days and sample size
 * travel as strings in requests, while AppEntry, the element of the list reply, types them as int
 * and float.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.App
{
    using Tobii.Statistics.Client.Utils.Network;
    using Tobii.Statistics.Client.Utils;
    using System;
    using System.Collections.Generic;

    public class AppConfigure : AuthenticatedOutgoing
    {
        public string App { get; set; }
        
        public string Retentiondays  { get; set; }
        
        public string Samplesize     { get; set; }

        public AppConfigure(Guid iam) : base(iam, "/app/configure") { }
    }

    public class AppDefine : AuthenticatedOutgoing
    {
        public string App { get; set; }
        
        public string Retentiondays { get; set; }
        
        public string Samplesize { get; set; }

        public AppDefine(Guid iam) : base(iam, "/app/define") { }
    }

    public class AppEntry
    {
        public string App { get; set; }
        
        public string Username { get; set; }
        
        public string Mail { get; set; }
        
        public int Retentiondays { get; set; }
        
        public float Samplesize { get; set; }
    }

    /// <summary>
    /// Reply to AppList: a DataIncoming whose payload is a list of AppEntry rows.
    /// </summary>
    public class AppListIncoming : DataIncoming<List<AppEntry>>
    { }

    public class AppList : AuthenticatedOutgoing
    {
        public AppList(Guid iam) : base(iam, "/app/list") { }
    }

    public class AppUndefine : AuthenticatedOutgoing
    {
        public string App { get; set; }

        public AppUndefine(Guid iam) : base(iam, "/app/undefine") { }
    }
}
