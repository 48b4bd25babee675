/*
 * Finds an installed package for a given user, either by name and publisher or by family name, and
 * keeps the first match's full name and install date. LoadString then reads a resource key from
 * that package through the shell's indirect-string API. Constructor failures are logged and
 * rethrown. Finding no package is not an error: it only leaves PackageFullName null, so LoadString
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Tobii.Experience.Logging.Abstractions;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace Tobii.Tech.NETCommon.UWP
{
    public sealed class UWPPackageResourceLoader : IDisposable
    {
        public string PackageFullName { get; private set; }
        public DateTimeOffset PackageInstalledDate { get; private set; }

        public UWPPackageResourceLoader(string userSecurityId, string packageName, string packagePublisher)
        {
            try
            {
                var packageManager = new PackageManager();

                // ToList enumerates the results inside the try, so errors raised while iterating
                // are also logged and rethrown here.
                Initialize(packageManager.FindPackagesForUser(userSecurityId, packageName, packagePublisher).ToList());
            }
            catch (Exception e)
            {
                this.LogInfo("UWPPackageResourceLoader: caught exception", e);

                throw;
            }
        }

        /// <summary>
        /// Creates a resource loader for the <paramref name="packageFamilyName"/> for the specified <paramref name="userSecurityId"/>.
        /// </summary>
        /// <param name="userSecurityId">The security id retrieved from a user claim.</param>
        public UWPPackageResourceLoader(string userSecurityId, string packageFamilyName)
        {
            try
            {
                var packageManager = new PackageManager();

                Initialize(packageManager.FindPackagesForUser(userSecurityId, packageFamilyName).ToList());
            }
            catch (Exception e)
            {
                this.LogInfo("UWPPackageResourceLoader: caught exception", e);

                throw;
            }
        }

        private void Initialize(IEnumerable<Package> packages)
        {
            // Only the first match is used; when there is none, both properties keep their default
            // values.
            Package package = packages.FirstOrDefault();

            if (package == null)
                return;

            this.PackageFullName = package.Id.FullName;
            this.PackageInstalledDate = package.InstalledDate;
        }

        public string LoadString(string resourceKey, int maxLength = 1024)
        {
            if (PackageFullName == null)
                return null;

            var source = $"@{{{PackageFullName}? {resourceKey}}}";
            var output = new StringBuilder(maxLength);

            // The buffer capacity, maxLength (1024 by default), is passed as its size in
            // characters, which caps the length of the loaded text.
            SHLoadIndirectString(source, output, output.Capacity, IntPtr.Zero);

            return output.ToString();
        }

        [DllImport("shlwapi.dll", EntryPoint = "SHLoadIndirectString", ExactSpelling = true, CharSet = CharSet.Unicode, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern int SHLoadIndirectString(string pszSource, StringBuilder pszOutBuf, int cchOutBuf, IntPtr ppvReserved);

        public void Dispose()
        {
            
        }
    }
}
