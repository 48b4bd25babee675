using System;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	public static class VersionExtensions
	{
		public static bool IsNewerThan(this Version version, Version other)
		{
			return version.CompareTo(other) > 0;
		}
	}
}
