/*
 * Installs or uninstalls a pair of driver INF packages by launching a bundled installer executable
 * chosen for the OS bitness, driven by a first argument of install or uninstall and an optional
 * second argument of silent. Before installing, both INF files are rewritten in place with CRLF
 * line endings. Uninstalling runs the installer once per INF, bus first and then port, waiting a
 * bounded time for each. A missing or unknown first argument shows a usage dialog instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ZalreRia.VirtualRemote.DriversInstaller
{
    public static class Program
    {
        /// <summary>
        /// Milliseconds, so each uninstall step waits at most 3 seconds; WaitForExit returns after
        /// that even if the installer is still running.
        /// </summary>
        private const int ProcessExecutionTimeout = 3000;
        /// <summary>
        /// These relative paths resolve against the current working directory, not the executable's
        /// folder.
        /// </summary>
        private const string DriverInstallerFileX64 = @"drivers\dpinst-amd64.exe";
        private const string DriverInstallerFileX86 = @"drivers\dpinst-x86.exe";
        private const string DriverBusInfFile = @"drivers\ftdibus.inf";
        private const string DriverPortInfFile = @"drivers\ftdiport.inf";
        private const string InstallArgument = "install";
        private const string UninstallArgument = "uninstall";
        private const string SilentArgument = "silent";

        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                ShowArgumentsUsageDialog();
                return;
            }

            // Silent is recognised only in the second position; any further arguments are ignored.
            var hasSilentArgument = args.Length > 1 && args[1].Equals(SilentArgument, StringComparison.OrdinalIgnoreCase);

            var processArguments = string.Empty;

            if (hasSilentArgument)
            {
                // The leading space separates this switch from the " /U" text appended later for
                // uninstall.
                processArguments += " /S";
            }

            if (args[0].Equals(InstallArgument, StringComparison.OrdinalIgnoreCase))
            {
                if (File.Exists(DriverBusInfFile))
                {
                    // Collapsing CRLF to LF first keeps existing CRLF pairs from gaining an extra
                    // CR: "a\nb\r\nc" becomes "a\r\nb\r\nc". The text is read and written with the
                    // system default ANSI encoding.
                    var content = File.ReadAllText(DriverBusInfFile, Encoding.Default).Replace("\r\n", "\n").Replace("\n", "\r\n");
                    File.WriteAllText(DriverBusInfFile, content, Encoding.Default);
                }

                if (File.Exists(DriverPortInfFile))
                {
                    var content = File.ReadAllText(DriverPortInfFile, Encoding.Default).Replace("\r\n", "\n").Replace("\n", "\r\n");
                    File.WriteAllText(DriverPortInfFile, content, Encoding.Default);
                }

                // The choice follows the operating system's bitness, not this process's; if the
                // matching installer is missing, nothing happens and no error is shown.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (File.Exists(DriverInstallerFileX64))
                    {
                        // Install does not wait, so Main returns as soon as the installer starts.
                        Process.Start(DriverInstallerFileX64, processArguments);
                    }
                }
                else
                {
                    if (File.Exists(DriverInstallerFileX86))
                    {
                        Process.Start(DriverInstallerFileX86, processArguments);
                    }
                }
            }
            else if (args[0].Equals(UninstallArgument, StringComparison.OrdinalIgnoreCase))
            {
                // Uninstall does nothing unless both INF files exist.
                if (File.Exists(DriverBusInfFile) && File.Exists(DriverPortInfFile))
                {
                    // The INF path is made absolute and quoted so it survives spaces, e.g. " /S /U
                    // \"C:\\app\\drivers\\ftdibus.inf\"".
                    var processArgumentsBusDriver          = processArguments + " /U \"" + Path.GetFullPath(DriverBusInfFile) + "\"";
                    var processArgumentsPortArgumentsDrive = processArguments + " /U \"" + Path.GetFullPath(DriverPortInfFile) + "\"";
                    if (Environment.Is64BitOperatingSystem)
                    {
                        if (File.Exists(DriverInstallerFileX64))
                        {
                            var process = Process.Start(DriverInstallerFileX64, processArgumentsBusDriver);
                            // The null-conditional call covers Process.Start returning null when
                            // no new process is started.
                            process?.WaitForExit(ProcessExecutionTimeout);
                            var process1 = Process.Start(DriverInstallerFileX64, processArgumentsPortArgumentsDrive);
                            process1?.WaitForExit(ProcessExecutionTimeout);
                        }
                    }
                    else
                    {
                        if (File.Exists(DriverInstallerFileX86))
                        {
                            var process       = Process.Start(DriverInstallerFileX86, processArgumentsBusDriver);
                            process?.WaitForExit(ProcessExecutionTimeout);
                            var process1      = Process.Start(DriverInstallerFileX86, processArgumentsPortArgumentsDrive);
                            process1?.WaitForExit(ProcessExecutionTimeout);
                        }
                    }
                }
            }
            else
            {
                ShowArgumentsUsageDialog();
            }
        }

        private static void ShowArgumentsUsageDialog()
        {
            // The usage text shows the running executable's file name.
            MessageBox.Show("Usage: " +
                            Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName) +
                            " install|uninstall [silent]",
                            "Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
        }
    }
}
