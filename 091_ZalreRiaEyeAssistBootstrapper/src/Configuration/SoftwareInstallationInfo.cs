using System;
using ZalreRia.EyeAssist.Bootstrapper.Installation;

namespace ZalreRia.EyeAssist.Bootstrapper.Configuration
{
	/// <summary>
	/// Whether, and in which version, the product of a file is installed.
	/// </summary>
	public class SoftwareInstallationInfo
	{
		private SoftwareInstallationInfo(bool isInstalled, string productCode, Version installedVersion)
		{
			IsInstalled = isInstalled;
			ProductCode = productCode;
			InstalledVersion = installedVersion;
		}

		public bool IsInstalled { get; private set; }

		/// <summary>
		/// The name of the product's uninstall key.
		/// </summary>
		public string ProductCode { get; private set; }

		public Version InstalledVersion { get; private set; }

		/// <summary>
		/// Looks the file up by its display name and alternate names, in any language.
		/// </summary>
		public static SoftwareInstallationInfo FromFileElement(FileElement fileElement)
		{
			string productCode;
			Version installedVersion;
			bool isInstalled = InstallUtils.IsInstalled(fileElement, 0, out productCode, out installedVersion);
			return new SoftwareInstallationInfo(isInstalled, productCode, installedVersion);
		}
	}
}
