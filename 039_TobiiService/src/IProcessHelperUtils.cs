/*
 * Abstracts looking up a session's user SID, reporting success as a bool and logging through the
 * given delegate.
 */
using System;

namespace Tobii.Service
{
    internal interface IProcessHelperUtils
    {
        bool GetUserSid(out string userSid, uint sessionId, Action<string> logger);
    }
}
