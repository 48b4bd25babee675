using System;
using System.IO;
using System.Security.Cryptography;

namespace Briteza.Common.Utils
{
    /// <summary>
    /// Checksums of files.
    /// </summary>
    public static class HashUtils
    {
        /// <summary>
        /// Computes the MD5 checksum of a file as hex digits and compares it with the expected one.
        /// </summary>
        public static bool CompareMd5Checksum(string filePath, string expectedChecksum, out string actualChecksum, bool ignoreCase)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filePath))
            {
                actualChecksum = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }

            return string.Equals(actualChecksum, expectedChecksum, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }
}
