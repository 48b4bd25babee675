/*
 * Reads and writes the welcome guide's executable path in the machine-wide registry and launches
 * that program when the path names an existing file, optionally waiting for it to exit.
 */
using Microsoft.Win32;
using Tobii.Cx.Popup.Common.NameProviders;
using System.Diagnostics;
using System.IO;

namespace Tobii.Cx.Popup.Common.Utilities
{
    public class WelcomeGuideSettings
    {
        private const string ExecutableLocationValueName = "ExecutableLocation";
        private readonly INameProvider _nameProvider;

        /// <summary>
        /// Per instance, so each instance reads its own name provider's key and a replacement set
        /// on one instance affects only that one.
        /// </summary>
        private IRegistryHelper _registryWelcomeGuide;

        public WelcomeGuideSettings(INameProvider nameProvider)
        {
            _nameProvider = nameProvider;
        }

        public IRegistryHelper RegistryWelcomeGuide
        {
            // Uses HKEY_LOCAL_MACHINE, whereas UserSettings keeps its welcome-guide values under
            // HKEY_CURRENT_USER with the same sub-key name.
            get { return _registryWelcomeGuide ?? (_registryWelcomeGuide = new RegistryHelper(RegistryHive.LocalMachine, _nameProvider.RegistrySubKeyWelcomeGuide)); }
            set { _registryWelcomeGuide = value; }
        }

        public bool CanRunWelcomeGuide
        {
            get
            {
                var locationString = RegistryWelcomeGuide.ReadKey(ExecutableLocationValueName);
                // Both a non-empty value and an existing file are required, so a path to a deleted
                // file yields false.
                return (!string.IsNullOrEmpty(locationString) && File.Exists(locationString));
            }
        }

        public void RunWelcomeGuide(bool waitForExit = true)
        {
            if (CanRunWelcomeGuide)
            {
                // The path is read again here rather than reusing the one checked above.
                // Process.Start can return null, and the using block disposes the handle whether
                // or not it waits.
                using (var p = Process.Start(ExecutableLocation))
                if (waitForExit && p != null)
                {
                    p.WaitForExit();
                }
            }
        }

        public string ExecutableLocation
        {
            get { return RegistryWelcomeGuide.ReadKey(ExecutableLocationValueName); }
            set { RegistryWelcomeGuide.WriteKey(ExecutableLocationValueName, value); }
        }

        public bool HasExecutableLocation
        {
            get { return !string.IsNullOrEmpty(RegistryWelcomeGuide.ReadKey(ExecutableLocationValueName)); }
        }
    }
}
