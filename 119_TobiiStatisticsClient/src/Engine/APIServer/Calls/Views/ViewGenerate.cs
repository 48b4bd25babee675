/*
 * Request for /view/generate naming an app and a view, sent with a Guid; the reply returns only a
 * Token string.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Views
{
    using Tobii.Statistics.Client.Utils.Network;
    using System;

    public class ViewGenerateIncoming : BaseIncoming
    {
        public string Token { get; set; }
    }

    public class ViewGenerate : AuthenticatedOutgoing
    {
        public ViewGenerate(Guid iam) : base(iam, "/view/generate") { }

        public string App { get; set; }

        public string Name { get; set; }
    }
}
