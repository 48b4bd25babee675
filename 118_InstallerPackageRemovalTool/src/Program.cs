using System;
using System.IO;
using Tobii.Tech.NETCommon.Processes;

namespace InstallerPackageRemovalTool
{
    /// <summary>
    /// Removes installer packages: each argument is a package file or folder; a relative one lies in
    /// the user's local application data folder. Failures are logged and the run carries on.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                LogLine("Usage: InstallerPackageRemovalTool <package file or folder>...");
                return 1;
            }

            foreach (var arg in args)
            {
                var path = arg;
                if (!Path.IsPathRooted(path))
                {
                    if (!ProcessUserHelper.GetLocalAppDataFolder(out var localAppData, logger: LogLine))
                    {
                        continue;
                    }
                    path = Path.Combine(localAppData, path);
                }

                if (Directory.Exists(path))
                {
                    FileSystem.DeleteFolder(path, recursive: true, LogLine);
                }
                else
                {
                    FileSystem.DeleteFile(path, LogLine);
                }
            }
            return 0;
        }

        public static void LogLine(string line)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}");
        }
    }
}
