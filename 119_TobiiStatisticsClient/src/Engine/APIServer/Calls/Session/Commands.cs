/*
 * Actions that can be requested for a session: none, discard or upload.
 */
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Session
{
    public enum Commands
    {
        None,
        Discard,
        Upload
    }
}
