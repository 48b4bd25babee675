using Microsoft.Win32;

namespace ZalreRia.EyeAssist.Bootstrapper.Utils
{
    /// <summary>
    /// Reads where an installed application registered its executable, under
    /// HKLM\Software\Tobii\&lt;application key&gt;.
    /// </summary>
    public class RegistryHelper
    {
        private const string TobiiRegistryPath = @"Software\Tobii\";
        private const string ExecutablePathValueName = "ExecutablePath";

        private readonly string _applicationKeyName;

        public RegistryHelper(string applicationKeyName)
        {
            _applicationKeyName = applicationKeyName;
        }

        /// <summary>
        /// Null when the configuration guide is not registered.
        /// </summary>
        public string ConfigurationGuideExecutablePath
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(TobiiRegistryPath + _applicationKeyName))
                {
                    return key == null ? null : key.GetValue(ExecutablePathValueName) as string;
                }
            }
        }
    }
}
