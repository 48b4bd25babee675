/*
 * Opens the local settings store of another installed package family by name and returns its
 * values as a dictionary, or null. Lookup failures are logged and swallowed, so callers must
 * handle a null result rather than an exception.
 */
using System.Collections.Generic;
using Tobii.Experience.Logging.Abstractions;
using Windows.Management.Core;

namespace Tobii.Tech.NETCommon.UWP
{
    public static class UWPLocalSettingsForPackageFamily
    {
        public static IDictionary<string, object> CreateForPackageFamily(string packageFamilyName)
        {
            IDictionary<string, object> localSettings = null;

            try
            {
                var appData = ApplicationDataManager.CreateForPackageFamily(packageFamilyName);

                // The null-conditional also yields null if the manager returns no application
                // data.
                localSettings = appData?.LocalSettings.Values;
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                packageFamilyName.LogError($"Unable to find installed app '{packageFamilyName}', this should not happen!", fnfe);
            }
            catch (System.Exception e)
            {
                packageFamilyName.LogError($"Unspecified error when trying to find package for '{packageFamilyName}'", e);
            }

            return localSettings;
        }
    }
}
