using System.Configuration;

namespace ZalreRia.EyeAssist.Bootstrapper.Configuration
{
	/// <summary>
	/// One installer. FileName is relative to the bootstrapper's folder. Arguments may hold
	/// {fileName} and {logFile}, UninstallArguments {productCode} and {logFile}. When Executor is
	/// empty the file itself is run, otherwise Executor is run with the arguments (e.g. msiexec.exe).
	/// </summary>
	public class FileElement : ConfigurationElement
	{
		/// <summary>
		/// The name other files give in their prerequisites.
		/// </summary>
		[ConfigurationProperty("identifier", DefaultValue = "")]
		public string Identifier
		{
			get { return (string)this["identifier"]; }
		}

		/// <summary>
		/// Shown to the user, and matched against DisplayName of the installed products.
		/// </summary>
		[ConfigurationProperty("displayName", IsRequired = true)]
		public string DisplayName
		{
			get { return (string)this["displayName"]; }
		}

		[ConfigurationProperty("fileName", IsRequired = true)]
		public string FileName
		{
			get { return (string)this["fileName"]; }
		}

		[ConfigurationProperty("version", DefaultValue = "")]
		public string Version
		{
			get { return (string)this["version"]; }
		}

		[ConfigurationProperty("executor", DefaultValue = "")]
		public string Executor
		{
			get { return (string)this["executor"]; }
		}

		[ConfigurationProperty("arguments", DefaultValue = "")]
		public string Arguments
		{
			get { return (string)this["arguments"]; }
		}

		[ConfigurationProperty("uninstallArguments", DefaultValue = "")]
		public string UninstallArguments
		{
			get { return (string)this["uninstallArguments"]; }
		}

		/// <summary>
		/// Uninstall an installed earlier version before installing this one.
		/// </summary>
		[ConfigurationProperty("uninstallBeforeInstall", DefaultValue = false)]
		public bool UninstallBeforeInstall
		{
			get { return (bool)this["uninstallBeforeInstall"]; }
		}

		/// <summary>
		/// Install even when an older version is installed.
		/// </summary>
		[ConfigurationProperty("replacePreviousVersions", DefaultValue = false)]
		public bool ReplacePreviousVersions
		{
			get { return (bool)this["replacePreviousVersions"]; }
		}

		/// <summary>
		/// Name of a process that must not run while this file installs.
		/// </summary>
		[ConfigurationProperty("requireProcessClosed", DefaultValue = "")]
		public string RequireProcessClosed
		{
			get { return (string)this["requireProcessClosed"]; }
		}

		/// <summary>
		/// This file's share of the progress bar, relative to the other files.
		/// </summary>
		[ConfigurationProperty("relativeSize", DefaultValue = 1)]
		public int RelativeSize
		{
			get { return (int)this["relativeSize"]; }
		}

		/// <summary>
		/// Skipped when the installer runs with NoUpdateNotifier.
		/// </summary>
		[ConfigurationProperty("isUpdateNotifier", DefaultValue = false)]
		public bool IsUpdateNotifier
		{
			get { return (bool)this["isUpdateNotifier"]; }
		}

		/// <summary>
		/// Files that must be installed before this one.
		/// </summary>
		[ConfigurationProperty("prerequisites")]
		public ElementCollection<PrerequisiteFileElement> PrerequisiteFiles
		{
			get { return (ElementCollection<PrerequisiteFileElement>)this["prerequisites"]; }
		}

		/// <summary>
		/// Other names under which this product may be installed.
		/// </summary>
		[ConfigurationProperty("alternateNames")]
		public ElementCollection<AlternativeNameElement> AlternateNames
		{
			get { return (ElementCollection<AlternativeNameElement>)this["alternateNames"]; }
		}
	}
}
