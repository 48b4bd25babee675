using Microsoft.Win32;

namespace Tobii.QuavaRia.Common
{
    public static class VersionUtilities
    {
        private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The DisplayVersion of the installed product whose DisplayName is productName, or an empty string.
        /// </summary>
        public static string GetInstalledVersion(string productName)
        {
            using (var uninstallKey = Registry.LocalMachine.OpenSubKey(UninstallKeyPath))
            {
                if (uninstallKey != null)
                {
                    foreach (var name in uninstallKey.GetSubKeyNames())
                    {
                        using (var productKey = uninstallKey.OpenSubKey(name))
                        {
                            if (productKey != null && productName.Equals(productKey.GetValue("DisplayName") as string))
                            {
                                return productKey.GetValue("DisplayVersion") as string ?? string.Empty;
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }
    }
}
