using System;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	/// <summary>
	/// Thrown when the installers cannot be ordered so that every prerequisite comes first.
	/// </summary>
	public class PrerequisitesException : Exception
	{
		public PrerequisitesException()
			: base("Could not satisfy all installation prerequisites.")
		{
		}
	}
}
