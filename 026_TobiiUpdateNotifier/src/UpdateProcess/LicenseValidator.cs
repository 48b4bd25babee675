using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Tobii.Licensing;
using Version = Tobii.Cx.Popup.Server.Data.DomainModel.Version;

namespace Tobii.UpdateNotifier.UpdateProcess
{
    /// <summary>
    /// Offers a licensed version only to a computer holding a valid licence for it. A version's
    /// licensing information is the licence definition (a LicenseBlob as XML); a version without
    /// one needs no licence.
    /// </summary>
    internal class LicenseValidator
    {
        private readonly ILicenseLogger _licenseLogger = new LicenseLogger();

        /// <summary>
        /// Keeps the recommended version when it needs no licence or is licensed here; otherwise
        /// recommends the newest version newer than the installed one that needs no licence.
        /// Returns false when no version is left to recommend.
        /// </summary>
        public bool SetRecommendedVersionBasedOnLicenseInfo(Software software)
        {
            var recommended = software.RecommendedVersion;
            if (recommended == null)
            {
                return false;
            }

            if (!RequiresLicense(recommended) || IsLicensed(recommended))
            {
                return true;
            }

            var installed = software.CurrentVersion?.FullVersion;
            var unlicensed = (software.Versions ?? new Version[0])
                .Where(v => !RequiresLicense(v) && v.FullVersion != null && (installed == null || v.FullVersion > installed))
                .OrderBy(v => v.FullVersion)
                .LastOrDefault();

            Log.InfoFormat("{0} {1} needs a licence this computer does not have; recommending {2}.", software.Name, recommended.VersionAsString,
                unlicensed != null ? unlicensed.VersionAsString : "nothing");
            software.RecommendedVersion = unlicensed;
            return unlicensed != null;
        }

        private static bool RequiresLicense(Version version)
        {
            return !string.IsNullOrWhiteSpace(version.VersionLicensingInformation?.LicensingInformation);
        }

        private bool IsLicensed(Version version)
        {
            LicenseBlob blob;
            try
            {
                using (var reader = new StringReader(version.VersionLicensingInformation.LicensingInformation))
                {
                    blob = (LicenseBlob)new XmlSerializer(typeof(LicenseBlob)).Deserialize(reader);
                }
            }
            catch (InvalidOperationException e)
            {
                Log.Warn("Could not read the licensing information of version " + version.VersionAsString, e);
                return false;
            }

            var licensed = false;
            var validator = LicenseFactory.CreateLicenseValidator(_licenseLogger, blob);
            validator.RaiseLicenseStatusEvent += (sender, e) => licensed |= e.Status == LicenseStatusEventArgs.LicenseStatus.Valid;
            try
            {
                validator.ValidateStoredKeys();
            }
            finally
            {
                (validator as IDisposable)?.Dispose();
            }

            return licensed;
        }
    }
}
