/*
 * Carries the configured file element whose installer file was missing and was therefore left out
 * of the install queue.
 */
using System;
using ZalreRia.EyeAssist.Bootstrapper.Configuration;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	public class InstallerFileNotFoundEventArgs : EventArgs
	{
		public InstallerFileNotFoundEventArgs(FileElement fileElement)
		{
			FileElement = fileElement;
		}

		public FileElement FileElement { get; private set; }
	}
}
