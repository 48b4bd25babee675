using System;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	public class ProgressEventArgs : EventArgs
	{
		public ProgressEventArgs(double progress)
		{
			Progress = progress;
		}

		/// <summary>
		/// Percent, 0 to 100.
		/// </summary>
		public double Progress { get; private set; }
	}
}
