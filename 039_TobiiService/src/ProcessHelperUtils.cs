/*
 * Passes a session's user SID lookup straight through to the static process helper, behind an
 * instance interface.
 */
using System;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.Service
{
    internal sealed class ProcessHelperUtils : IProcessHelperUtils
    {
        public bool GetUserSid(out string userSid, uint sessionId, Action<string> logger)
        {
            return ProcessUserHelper.GetUserSid(out userSid, sessionId, logger);
        }
    }
}
