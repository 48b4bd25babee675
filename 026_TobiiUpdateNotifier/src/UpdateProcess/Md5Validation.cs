using System;
using System.IO;
using System.Security.Cryptography;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace Tobii.UpdateNotifier.UpdateProcess
{
    /// <summary>
    /// Checks a downloaded installer against the MD5 sum the update service gives for it.
    /// </summary>
    public class Md5Validation
    {
        /// <summary>
        /// True when the software's downloaded file exists and its MD5 sum is the one of its
        /// recommended version (hex, any case).
        /// </summary>
        public bool ValidateSoftware(Software software)
        {
            var expected = software.RecommendedVersion?.FileMd5Sum;
            if (string.IsNullOrEmpty(software.TempFilePath) || !File.Exists(software.TempFilePath) || string.IsNullOrEmpty(expected))
            {
                Log.Warn("Cannot validate " + software.Name + ": no downloaded file or no MD5 sum.");
                return false;
            }

            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(software.TempFilePath))
            {
                var actual = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
                if (!string.Equals(actual, expected.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    Log.Warn(string.Format("MD5 sum of {0} is {1}, expected {2}.", software.TempFilePath, actual, expected));
                    return false;
                }
            }

            return true;
        }
    }
}
