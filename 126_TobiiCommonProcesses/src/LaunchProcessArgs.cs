/*
 * Carries a command line, user token, logger and UI-access and high-integrity flags as one value.
 */
using System;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.Tech.NETCommon.Processes
{
    public struct LaunchProcessArgs
    {
        public string CmdLine;
        public IntPtr UserToken;
        public ILogger Logger;
        public bool UiAccess;
        public bool HighIntegrity;
    }
}
