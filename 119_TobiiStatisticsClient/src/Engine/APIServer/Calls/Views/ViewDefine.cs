/*
 * Request for /view/define: alongside its Guid, it names an app and a view and sends the
 * definition and interval as strings.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Views
{
    using Tobii.Statistics.Client.Utils.Network;
    using System;

    public class ViewDefine : AuthenticatedOutgoing
    {
        public ViewDefine(Guid iam) : base(iam, "/view/define") { }

        public string App { get; set; }

        public string Name { get; set; }

        public string Definition { get; set; }

        public string Interval { get; set; }
    }
}
