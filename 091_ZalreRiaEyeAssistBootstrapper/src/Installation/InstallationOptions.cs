namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	/// <summary>
	/// A collection of settings that affect the behavior of the installation queue
	/// </summary>
	public static class InstallationOptions
	{
		/// <summary>
		/// If True, programs that would otherwise be started after the installation is finished will have their start suppressed.
		/// </summary>
		public static bool NoStart { get; set; }

		/// <summary>
		/// If True, the Update Notifier service will not be installed.
		/// </summary>
		public static bool NoUpdate { get; set; }
	}
}
