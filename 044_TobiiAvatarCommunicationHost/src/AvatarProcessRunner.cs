/*
 * Starts, detects, kills and pre-reads the renderer executable through System.Diagnostics.Process.
 * Start and Cache do their work on the thread pool. End and IsRunning match processes by the file
 * name without its extension, so any process with that name counts, wherever it was launched from.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.AvatarCommunication.Host
{
    public class AvatarProcessRunner : IAvatarProcessRunner
    {
        public Task<IProcessInfo> Start(string fileName)
        {
            // A launch exception is logged and gives a null handle, which the host treats as a
            // failed launch.
            return Task.Run(new Func<IProcessInfo>(() =>
            {
                try
                {
                    // UseShellExecute false starts the file directly rather than through the
                    // shell. The executable's own folder becomes the working directory.
                    return new ProcessInfo(Process.Start(new ProcessStartInfo
                    {
                        WorkingDirectory = Path.GetDirectoryName(fileName),
                        FileName = fileName,
                        UseShellExecute = false,
                        Arguments = "-batchmode"
                    }));
                }
                catch (Exception e)
                {
                    this.LogError("Failed to start the renderer", e);
                }

                return null;
            }));
        }

        public void End(string processName)
        {
            // For example, "X\TobiiAvatarCamera.exe" matches every process named
            // TobiiAvatarCamera, including ones started from elsewhere.
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)))
            {
                process.Kill();
            }
        }

        public bool IsRunning(string processName)
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)).Length > 0;
        }

        public void Cache(string fileName)
        {
            // Returns at once. Every file under the executable's folder, subfolders included, is
            // read to its end in 4096-byte chunks and the bytes are discarded.
            Task.Run(() =>
            {
                try
                {
                    var directory = Path.GetDirectoryName(fileName);

                    if (Directory.Exists(directory))
                    {
                        this.LogDebug("Start cache render folder.");

                        var allFilePaths = Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories);
                        foreach (var currentFile in allFilePaths)
                        {
                            // FileShare.ReadWrite lets the read go ahead while another handle has
                            // the file open for writing.
                            using (BinaryReader reader = new BinaryReader(File.Open(currentFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                            {
                                var buffer = new Byte[4096];
                                while (reader.Read(buffer, 0, buffer.Length) != 0) ;
                            }
                        }

                        this.LogDebug("Avatar render folder cached.");
                    }
                }
                catch (Exception e)
                {
                    // One unreadable file ends the whole pass; the error is logged and nothing is
                    // thrown.
                    this.LogError("Failed to cache the renderer", e);
                }
            });
        }
    }
}
