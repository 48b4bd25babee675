/*
 * Opens and closes an on-screen keyboard. The tablet input panel is used when it exists; otherwise
 * the system osk.exe process is started or killed.
 */
namespace Tobii.Licensing.Utilities.Keyboard
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    public static class WindowsOnScreenKeyboard
    {
        public static void Open()
        {
            if (TabletInputPanel.Exists)
            {
                TabletInputPanel.Show();
            }
            else
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"osk.exe");
                if (!File.Exists(path))
                {
                    // Thrown before any process is started, so a missing executable leaves nothing
                    // running.
                    throw new FileNotFoundException($"Could not locate the on-screen keyboard executable. Path: {path}");
                }

                // A 32-bit process on 64-bit Windows has its System folder redirected. Redirection
                // is switched off only around the launch, so the real osk.exe path resolves, and
                // is then restored for the rest of the process.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    IntPtr ptr = IntPtr.Zero;
                    NativeMethods.Wow64DisableWow64FsRedirection(ref ptr);

                    Process.Start(path);

                    NativeMethods.Wow64RevertWow64FsRedirection(ptr);
                }
                else
                {                  
                    Process.Start(path);
                }
            }
        }

        /// <summary>
        /// Close the onscreen keyboard application running right now.
        /// </summary>
        public static void Close()
        {
            if (TabletInputPanel.IsRunning && TabletInputPanel.IsVisible)
            {
                TabletInputPanel.Toggle();
            }

            // This runs even after the panel branch, so an osk.exe window is closed regardless of
            // which keyboard Open chose.
            var keyboardCandidates = Process.GetProcessesByName("osk");
            if (keyboardCandidates.Any())
            {
                // Only the first matching process is killed; any further osk instances keep
                // running.
                keyboardCandidates.First().Kill();
            }
        }
    }
}
