using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using Microsoft.Win32;
using ZalreRia.EyeAssist.Bootstrapper.Configuration;
using ZalreRia.EyeAssist.Bootstrapper.Services;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	public class InstallUtils
	{
		private const string UnistallKey = @"software\microsoft\windows\currentversion\uninstall";
		private const string UnistallKeyWow6432Node = @"software\wow6432node\microsoft\windows\currentversion\uninstall";
		private const string DisplayNameValueName = "DisplayName";
		private const string DisplayVersionValueName = "DisplayVersion";
		private const string LanguageValueName = "Language";

		private readonly ILogService _logService;

		public InstallUtils(ILogService logService)
		{
			_logService = logService;
		}

		/// <summary>
		/// Looks for an uninstall entry under HKLM and HKCU, in both the native and WOW6432Node
		/// views. The subkey name is returned as productCode.
		/// </summary>
		public static bool IsInstalled(string displayName, int language, out string productCode, out Version installedVersion)
		{
			return IsInstalled(new[] {displayName}, language, out productCode, out installedVersion);
		}

		public static bool IsInstalled(FileElement fileElement, int language, out string productCode, out Version installedVersion)
		{
			return IsInstalled(new[] { fileElement.DisplayName }.Concat(fileElement.AlternateNames
				.OfType<AlternativeNameElement>()
				.Select(name => name.DisplayName)).ToArray(),
				language, out productCode, out installedVersion);
		}

		public static Version ParseVersion(string versionAsString)
		{
			// An empty version gives 0.0, and a malformed string throws from the Version
			// constructor.
			return !string.IsNullOrEmpty(versionAsString) ? new Version(versionAsString) : new Version();
		}

		/// <summary>
		/// Make sure the Windows Installer Service is not busy,
		/// If the service is busy, wait until it is available.
		/// </summary>
		/// <returns>True if successful, false if the service did not become available in time</returns>
		public bool WaitUntilWindowsInstallerServiceIsAvailable(TimeSpan maxWaitTime)
		{
			// The Global\_MSIExecute mutex is held while a Windows Installer installation runs.
			const string msiexecKeyName = "Global\\_MSIExecute";
			try
			{
				// Open mutex object that is used to serialize access to Windows Installer service
				using (var mutex = Mutex.OpenExisting(msiexecKeyName, MutexRights.Synchronize | MutexRights.Modify))
				{
					_logService.Info("Windows Installer might be busy, wait...");
					bool success = mutex.WaitOne(maxWaitTime, false); // Wait if any other install is working

					if (success)
					{
						// The mutex is released at once, because the aim is only to wait for it to be
						// free, not to keep it.
						mutex.ReleaseMutex();
						_logService.Info("The Windows Installer is ready to install");
					}
					return success;
				}
			}
			catch (WaitHandleCannotBeOpenedException)
			{
				// Mutex does not exist, all is fine
			}
			catch (ObjectDisposedException)
				// Mutex was disposed between opening it and attempting to wait on it
			{
				_logService.Info("Mutex was disposed between opening it and attempting to wait on it");
			}
			catch (Exception ex)
			{
				_logService.Error("Error waiting for Windows Installer service", ex);
			}
			// A missing mutex or any other failure counts as available, so the installer never
			// blocks on an error.
			return true;
		}

		private static bool IsInstalled(IList<string> names, int language, out string productCode, out Version installedVersion)
		{
			productCode = string.Empty;
			installedVersion = new Version();
			foreach (var installTuple in
					from rootkey in new[] {Registry.LocalMachine, Registry.CurrentUser} 
                    from uninstall in new[] { UnistallKey, UnistallKeyWow6432Node } 
                    select new { Root = rootkey, SubKeyName = uninstall })
			{
				using (RegistryKey uninstallKey = installTuple.Root.OpenSubKey(installTuple.SubKeyName))
				{
					if (uninstallKey == null)
					{
						continue;
					}
					foreach (var subKeyName in uninstallKey.GetSubKeyNames())
					{
						using (RegistryKey subKey = uninstallKey.OpenSubKey(subKeyName))
						{
							if (subKey == null || (subKey.GetValue(DisplayNameValueName) == null))
							{
								continue;
							}
							string currentItemDisplayName = subKey.GetValue(DisplayNameValueName).ToString();
							// Find a name that given as an argument
							if (names.Any(
								name => !string.IsNullOrEmpty(name) && string.Equals(name, currentItemDisplayName, StringComparison.CurrentCultureIgnoreCase)))
							{
								int installedLanguage = 0;
								// "LanguageValueName" is an optional registry value ane may be omitted even if the data is present
								// Also the data may be stored as string data or a DWORD value
								if (language > 0)
								{
									var keyValue = subKey.GetValue(LanguageValueName);
									if (keyValue != null)
									{
										if (keyValue is int)
										{
											installedLanguage = (int)keyValue;
										}
										else
										{
											string keyValueAsString = keyValue as string;
											if (keyValueAsString != null)
											{
												Int32.TryParse(keyValueAsString, out installedLanguage);
											}
										}
									}
								}
								// A language of 0 or less matches any language; otherwise the
								// entry must carry an equal Language value.
								if (((language <= 0) || (language == installedLanguage)))
								{
									productCode = subKeyName;
									installedVersion = ParseVersion(subKey.GetValue(DisplayVersionValueName) as string);
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}
	}
}
