/*
 * Request for /view/delete, which identifies the view to remove by app and name alongside the
 * Guid.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Views
{
    using Tobii.Statistics.Client.Utils.Network;
    using System;

    public class ViewDelete : AuthenticatedOutgoing
    {
        public ViewDelete(Guid iam) : base(iam, "/view/delete") { }

        public string App { get; set; }

        public string Name { get; set; }
    }
}
