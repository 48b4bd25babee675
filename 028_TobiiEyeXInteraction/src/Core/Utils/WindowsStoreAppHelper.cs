/*
 * Looks up the install date of one fixed Store package on a thread-pool task and returns it as
 * text, or an empty string when the loader reports no date.
 */
using System;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.UWP;
using System.Globalization;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class WindowsStoreAppHelper : IWindowsStoreAppHelper
    {
        private Task<string> GetStoreAppPackageInstallDate(string packageName)
        {
            return Task.Run(() =>
            {
                using (UWPPackageResourceLoader UWPPackageResourceLoader = new UWPPackageResourceLoader("", packageName, "CN=B8D4B35B-E910-4F66-9E87-5BBD85B5A3D9"))
                {
                    DateTimeOffset installDate = UWPPackageResourceLoader.PackageInstalledDate;
                    if (installDate != default(DateTimeOffset))
                    {
                        // The invariant culture fixes the format as month/day/year with a 24-hour
                        // time, whatever the system locale.
                        return installDate.DateTime.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            });
        }

        public async Task<string> RetrieveExperienceAppInstallDate()
        {
            return await GetStoreAppPackageInstallDate("TobiiAB.TobiiEyeTrackingPortal") ;
        }
    }
}
