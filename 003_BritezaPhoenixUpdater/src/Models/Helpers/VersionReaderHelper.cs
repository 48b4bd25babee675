/*
 * Reads a Version from one of four sources: an assembly's metadata, an MSI's ProductVersion
 * property, the machine-wide uninstall registry entries, or a JSON version file. Each public
 * reader catches its own errors. When its input is missing or unreadable it logs a warning and
 * returns an empty Version (0.0) instead of throwing, so callers can compare results with == or !=
 * directly. The registry lookup searches both the 32-bit and the 64-bit registry views through
 * FindApplicationKey.
 */
using Microsoft.Deployment.WindowsInstaller.Linq;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Models.Dto;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Models.Helpers
{
   public class VersionReaderHelper : IVersionReaderHelper
   {
      /// <summary>
      /// Key under HKLM whose subkeys each describe one installed product through DisplayName and
      /// DisplayVersion values.
      /// </summary>
      private const string UninstallRegistryPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

      private readonly ILog _log;

      public VersionReaderHelper(ILog log)
      {
         _log = log;
      }

      public Version ReadVersionFromAssembly(string path)
      {
         if (!File.Exists(path))
         {
            _log.WarnCallerData(GetType().Name, $"Assembly file [{path}] doesn't exist!", method: nameof(ReadVersionFromAssembly));
            return new Version();
         }

         try
         {
            // Reads the version from the assembly manifest without loading the assembly into the
            // process; a file that is not a .NET assembly throws and ends in the catch below.
            return AssemblyName.GetAssemblyName(path).Version;
         }
         catch (Exception ex)
         {
            _log.WarnCallerData(GetType().Name, $"Exception during reading assembly version! Assembly=[{path}].", ex, method: nameof(ReadVersionFromAssembly));

            return new Version();
         }
      }

      public Version ReadVersionFromInstaller(string path)
      {
         if (!File.Exists(path))
         {
            _log.WarnCallerData(GetType().Name, $"Installer file [{path}] doesn't exist!", method: nameof(ReadVersionFromInstaller));
            return new Version();
         }

         try
         {
            // The using block closes the MSI database before the method returns, on the exception
            // path as well.
            using (var database = new QDatabase(path))
            {
               // Takes the value of the ProductVersion row from the Property table; when no such
               // row exists, FirstOrDefault yields null and that is what ToVersion receives.
               return database
                  .Properties.Where(x => x.Property == "ProductVersion")
                  .Select(x => x.Value)
                  .AsEnumerable()
                  .FirstOrDefault()
                  .ToVersion();
            }
         }
         catch (Exception ex)
         {
            _log.WarnCallerData(GetType().Name, $"Exception during reading installer version! Assembly=[{path}].", ex, method: nameof(ReadVersionFromInstaller));

            return new Version();
         }
      }

      public Version ReadVersionFromRegistry(string name)
      {
         try
         {
            // The 32-bit view is searched first and the 64-bit view only when that gives nothing
            // usable, so an entry in the 32-bit view wins when both exist.
            var version = FindApplicationKey(RegistryView.Registry32, name);

            if (version.IsWhitespace())
            {
               version = FindApplicationKey(RegistryView.Registry64, name);
            }

            return version.ToVersion();
         }
         catch (Exception ex)
         {
            _log.WarnCallerData(GetType().Name, $"Exception during reading installed application from registry! Application=[{name}].", ex, method: nameof(ReadVersionFromRegistry));
            return new Version();
         }
      }

      public Version ReadVersionFromVersionFile(string path)
      {
         if (!File.Exists(path))
         {
            _log.WarnCallerData(GetType().Name, $"Version file [{path}] doesn't exist!", method: nameof(ReadVersionFromVersionFile));
            return new Version();
         }

         try
         {
            // Expects JSON whose Version member holds the version string; malformed JSON or a
            // missing member ends in the catch and returns 0.0.
            return File.ReadAllText(path).FromJson<VersionData>().Version.ToVersion();
         }
         catch (Exception ex)
         {
            _log.WarnCallerData(GetType().Name, $"Exception during reading version file! File=[{path}].", ex, method: nameof(ReadVersionFromVersionFile));
            return new Version();
         }
      }

      /// <summary>
      /// Returns the DisplayVersion of the first uninstall subkey whose DisplayName equals name
      /// exactly (ordinal, case-sensitive), or null when the Uninstall key is absent or nothing
      /// matches; each key opened along the way is disposed.
      /// </summary>
      private string FindApplicationKey(RegistryView registryView, string name)
      {
         using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
         {
            using (var uninstallKey = baseKey.OpenSubKey(UninstallRegistryPath))
            {
               if (uninstallKey == null)
               {
                  return null;
               }

               foreach (var subKeyName in uninstallKey.GetSubKeyNames())
               {
                  using (var subKey = uninstallKey.OpenSubKey(subKeyName))
                  {
                     if (subKey.ReadRegistryKey("DisplayName") == name)
                     {
                        return subKey.ReadRegistryKey("DisplayVersion");
                     }
                  }
               }

               return null;
            }
         }
      }
   }
}
