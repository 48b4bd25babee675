/*
 * Imports a user ID left by an earlier installation. It formats a 32-character hex string as a
 * dashed GUID, and reads a GUID from the shared application-data folder.
 */
using System;
using System.IO;

namespace Tobii.Statistics.Client.Utils.Legacy
{
    public class LegacyUserIDImporter
    {
        public static string ShortString2GUIDString(string o)
        {
            // The input must have at least 32 characters, or Substring throws
            // ArgumentOutOfRangeException. "0123456789abcdef0123456789abcdef" becomes
            // "01234567-89ab-cdef-0123-456789abcdef" (8-4-4-4-12).
            var p1 = o.Substring(0, 8);
            var p2 = o.Substring(8, 4);
            var p3 = o.Substring(12, 4);
            var p4 = o.Substring(16, 4);
            var p5 = o.Substring(20, 12);
            return p1 + "-" + p2 + "-" + p3 + "-" + p4 + "-" + p5;
        }

        public static Guid GetLegecyUserID()
        {
            // A missing file, an empty file, an unparseable first line or any I/O error all give
            // Guid.Empty. Only the first line of user.id is read.
            try
            {
                var dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Tobii\Tobii Interaction Statistics\V1\");
                var userid = Path.Combine(dir, "user.id");
                if (string.IsNullOrEmpty(dir))
                    return Guid.Empty;
                if (!File.Exists(userid))
                    return Guid.Empty;
                using (var sr = new StreamReader(userid))
                {
                    var result = sr.ReadLine();
                    if (result != null)
                        return Guid.Parse(result);
                }
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
            return Guid.Empty;
        }
    }
}
