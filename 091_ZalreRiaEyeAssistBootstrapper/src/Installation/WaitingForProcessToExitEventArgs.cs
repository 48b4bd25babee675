using System;
using ZalreRia.EyeAssist.Bootstrapper.Configuration;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	public class WaitingForProcessToExitEventArgs : EventArgs
	{
		public WaitingForProcessToExitEventArgs(FileElement fileElement)
		{
			FileElement = fileElement;
		}

		public FileElement FileElement { get; private set; }
	}
}
