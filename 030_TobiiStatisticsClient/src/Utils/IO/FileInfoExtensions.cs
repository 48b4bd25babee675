/*
 * Detects whether another handle holds a file by trying to open it with exclusive read/write
 * access.
 */
using System.IO;

namespace Tobii.Statistics.Client.Utils.IO
{
    public static class FileInfoExtensions
    {
        public static bool IsFileLocked(this FileInfo file)
        {
            try
            {
                // FileShare.None fails with an IOException whenever any other handle is open on
                // the file.
                using (var stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    stream.Equals(null);
                }
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException derives from IOException, so this catch must come first.
                // With it, a missing file counts as unlocked. Other exceptions, such as
                // UnauthorizedAccessException, propagate to the caller.
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            return false;
        }
    }
}
