/*
 * Reads and writes update-notifier settings stored as string values under one subkey of the
 * local-machine registry hive. Every member goes through a single RegistryHelper that is created
 * on first use, so constructing this object does not create it. Boolean flags are parsed from
 * their stored text and fall back to false, and the executable location written here is the value
 * the launch check and the launcher read back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32; 

namespace Tobii.Cx.Popup.Common.Utilities
{
    public class UpdateNotifierSettings
    {
        private const string RetrieveUnreleasedVersionsValueName = "RetrieveUnreleasedVersions";
        private const string UseDummySerialNumberValueName = "UseDummySerialNumber";
        private const string DummySerialNumberValueName = "DummySerialNumber";
        private const string ExecutableLocationValueName = "ExecutableLocation";

        private RegistryHelper _registryUpdateNotifier;

        public UpdateNotifierSettings(string registrySubKeyUpdateNotifier)
        {
            RegistrySubKeyUpdateNotifier = registrySubKeyUpdateNotifier;
        }

        public string RegistrySubKeyUpdateNotifier { get; private set; }

        private RegistryHelper RegistryUpdateNotifier
        {
            // Creates the helper once and reuses it; the subkey is fixed at construction, so every
            // later read and write targets the same key.
            get { return _registryUpdateNotifier ?? (_registryUpdateNotifier = new RegistryHelper(RegistryHive.LocalMachine, RegistrySubKeyUpdateNotifier)); }
        }

        /// <summary>
        /// Determines whether the system can run TobiiUpdateNotifier.
        /// </summary>
        /// <remarks>True if the executable exists.</remarks>
        public bool CanRunManualCheckForUpdates
        {
            get
            {
                var executable = RegistryUpdateNotifier.ReadKey(ExecutableLocationValueName);
                // An empty or missing value and a path to a file that does not exist both give
                // false.
                return !String.IsNullOrEmpty(executable) && File.Exists(executable);
            }
        }

        public void ManualCheckForUpdates()
        {
            var executable = RegistryUpdateNotifier.ReadKey(ExecutableLocationValueName);
            // A missing value and a path to a missing file are checked separately, so the message
            // box says which one failed; the process starts only when both checks pass.
            if (!string.IsNullOrEmpty(executable))
            {
                if (File.Exists(executable))
                    Process.Start(executable);
                else
                    MessageBox.Show("Cannot run Update Notifier, executable not found.");
            }
            else
            {
                MessageBox.Show("Cannot run Update Notifier, path to executable not found.");
            }
        }

        public string ExecutableLocation { set { RegistryUpdateNotifier.WriteKey(ExecutableLocationValueName, value, false); } }

        public bool RetrieveUnreleasedVersions
        {
            get
            {
                bool ret;
                // TryParse leaves ret false when the value is missing or not "True" or "False" in
                // any letter case, so "yes" gives false.
                bool.TryParse(RegistryUpdateNotifier.ReadKey(RetrieveUnreleasedVersionsValueName), out ret);
                return ret;
            }
        }

        public bool UseDummySerialNumber
        {
            get
            {
                bool ret;
                // Same parsing as RetrieveUnreleasedVersions: anything unparseable reads as false.
                bool.TryParse(RegistryUpdateNotifier.ReadKey(UseDummySerialNumberValueName), out ret);
                return ret;
            }
        }

        /// <summary>
        /// Returns the serial number from the registry or null if device serial number should be used
        /// </summary>
        public string DummySerialNumber
        {
            get { return RegistryUpdateNotifier.ReadKey(DummySerialNumberValueName); }
        }
    }
}
