/*
 * Reads three startup flags from the process command line, each lazily on first request and then
 * cached for the instance's lifetime. Each getter takes the first argument that starts with its
 * prefix, compared case-insensitively, and uses the text after the last '='.
 */
using System;
using System.Linq;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Service
{
    internal sealed class EnvironmentProxy : IEnvironment
    {
        public string GetFolderPath(Environment.SpecialFolder specialFolder)
        {
            return Environment.GetFolderPath(specialFolder);
        }
        /// <summary>
        /// Null until the first call; after that, repeat calls neither re-read nor re-log the
        /// arguments.
        /// </summary>
        private bool? _waitForEula;

        public bool GetWaitForEulaConfiguration()
        {
            if (_waitForEula != null)
            {
                return _waitForEula.Value;
            }
            var commandLineArgs = Environment.GetCommandLineArgs();
            this.LogDebug("Commandline arguments are: " + string.Join(",", commandLineArgs));
            var starterSetting =
                commandLineArgs.FirstOrDefault(a => a.StartsWith("-WaitForEULA=", StringComparison.InvariantCultureIgnoreCase));
            if (starterSetting == null)
            {
                _waitForEula = false;
            }
            else
            {
                // Split takes the segment after the last '=', so "-WaitForEULA=x=1" reads as "1".
                var value = starterSetting.Split('=').LastOrDefault();
                // Only an exact "1" enables: "-WaitForEULA=1" gives true, while
                // "-waitforeula=true" or a missing argument gives false.
                _waitForEula = value == "1";
            }

            return _waitForEula.Value;
        }

        private bool? _deviceDefaultEnabled;
        public bool GetDeviceDefaultEnabledConfiguration()
        {
            if (_deviceDefaultEnabled != null)
            {
                return _deviceDefaultEnabled.Value;
            }
            var commandLineArgs = Environment.GetCommandLineArgs();
            this.LogDebug("Commandline arguments are: " + string.Join(",", commandLineArgs));
            var starterSetting =
                commandLineArgs.FirstOrDefault(a => a.StartsWith("-DeviceDefaultEnabled=", StringComparison.InvariantCultureIgnoreCase));
            if (starterSetting == null)
            {
                _deviceDefaultEnabled = true;
            }
            else
            {
                var value = starterSetting.Split('=').LastOrDefault();
                // Inverted default: absence or any value other than "0" enables, so
                // "-DeviceDefaultEnabled=" yields an empty string and still gives true.
                _deviceDefaultEnabled = value != "0";
            }

            return _deviceDefaultEnabled.Value;
        }

        private bool? _killOnDisable;
        public bool GetKillOnDisableConfiguration()
        {
            if (_killOnDisable != null)
            {
                return (bool) _killOnDisable;
            }
            var commandLineArgs = Environment.GetCommandLineArgs();
            this.LogDebug("Commandline arguments are: " + string.Join(",", commandLineArgs));
            var starterSetting =
                commandLineArgs.FirstOrDefault(a => a.StartsWith("-KillOnDisable=", StringComparison.InvariantCultureIgnoreCase));
            if (starterSetting == null)
            {
                _killOnDisable = false;
            }
            else
            {
                var value = starterSetting.Split('=').LastOrDefault();
                // Same rule as the EULA flag: only "1" turns it on, and absence means false.
                _killOnDisable = value == "1";
            }

            return (bool)_killOnDisable;
        }
    }
}
