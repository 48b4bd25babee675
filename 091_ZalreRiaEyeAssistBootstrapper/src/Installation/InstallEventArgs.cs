/*
 * Carries the runner's IsInstalling value at the moment an install event is raised.
 */
using System;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	public class InstallEventArgs : EventArgs
	{
		public InstallEventArgs(bool installing)
		{
			IsInstalling = installing;
		}

		public bool IsInstalling { get; private set; }
	}
}
