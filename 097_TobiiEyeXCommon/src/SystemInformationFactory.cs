using System;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Common
{
    public class SystemInformationFactory : ISystemInformationFactory
    {
        public ISystemInformation CreateSystemInformation()
        {
            return new SystemInformation();
        }

        /// <summary>
        /// Reads the Version value the updater keeps for each installed application, under its
        /// name beside the bundle's own key.
        /// </summary>
        private class SystemInformation : ISystemInformation
        {
            public string GetVersionOfApp(string applicationName)
            {
                try
                {
                    using (var key = RegistryHive32Helper.OpenSubKey(RegistryHive.LocalMachine, RegistryKeys.UpdaterRegistryKey + "\\" + applicationName))
                    {
                        return key?.GetValue("Version")?.ToString();
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
