namespace Tobii.GazeViewer.Common.Utils
{
    using System;
    using System.IO;

    public static class DriveUtilities
    {
        /// <summary>
        /// The root of the drive named by a letter, "C:" or "C:\"; throws ArgumentException for
        /// anything else.
        /// </summary>
        public static string ValidateDriveName(string driveName)
        {
            var name = (driveName ?? string.Empty).Trim().TrimEnd('\\').TrimEnd(':');
            if (name.Length != 1 || !char.IsLetter(name[0]))
            {
                throw new ArgumentException("Not a drive name: " + driveName, "driveName");
            }

            return char.ToUpperInvariant(name[0]) + @":\";
        }

        /// <summary>
        /// The free space on the drive available to the user, in bytes.
        /// </summary>
        public static long GetFreeDriveSpace(string driveName)
        {
            return new DriveInfo(driveName).AvailableFreeSpace;
        }
    }
}
