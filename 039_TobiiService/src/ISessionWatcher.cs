/*
 * Exposes the current session id and raises Changed carrying the new id.
 */
using System;

namespace Tobii.Service
{
    internal interface ISessionWatcher
    {
        SessionId SessionId { get; }

        event EventHandler<SessionId> Changed;
    }
}
