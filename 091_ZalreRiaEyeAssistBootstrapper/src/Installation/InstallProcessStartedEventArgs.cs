/*
 * Carries the configured file element whose installer process the runner has just started, for
 * InstallProcessStarted subscribers.
 */
using System;
using ZalreRia.EyeAssist.Bootstrapper.Configuration;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
    public class InstallProcessStartedEventArgs : EventArgs
    {
		public InstallProcessStartedEventArgs(FileElement fileElement)
        {
            FileElement = fileElement;
        }

		public FileElement FileElement { get; private set; }
    }
}
