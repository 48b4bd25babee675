/*
 * Runs one maintenance action, chosen by the first command-line argument, and reports progress as
 * timestamped console lines. The actions are: copy or delete a file; delete a Windows service;
 * stop and delete a runtime service and remove its log files and data folders; write a packed
 * version number to the 64-bit registry; or launch a registered URI protocol as a notification.
 * Main calls InitLogging first, then checks the argument count for the chosen command and logs a
 * usage line when too few are given. The service actions run an elevated sc.exe and then poll
 * ServiceController. SendNotification ends the process itself through Environment.Exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;

namespace HeadlessCommand
{
    internal class Program
    {
        /// <summary>
        /// Adds the local time to the millisecond and the process id, right-aligned in five
        /// characters. The line goes through Trace, so it reaches only the listeners that
        /// InitLogging installed.
        /// </summary>
        public static void LogLine(string messageLine)
        {
            var logLine = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}" + 
                          $" ({Process.GetCurrentProcess().Id,5})  {messageLine}";
            Trace.WriteLine(logLine);
        }

        static void Main(string[] args)
        {
            // Must run before any LogLine call; otherwise early messages go to the default trace
            // listeners instead of the console.
            InitLogging(); 
            
            // Main returns void, so usage errors like this one still end with exit code 0.
            if (args.Length == 0)
            {
                LogLine("Missing command. First parameter should be any of 'copy_file', 'delete_file', 'delete_service', 'delete_runtime_service', 'pre_add_reference' or 'send_notification'.");
                return;
            }

            // The comparisons are exact and case-sensitive; an unrecognised command matches no
            // branch and exits without any message.
            if (args[0] == "copy_file")
            {
                if (args.Length < 3)
                {
                    LogLine("Copy file arguments required: \"copy_file <source path> <destination path>\"");
                    return;
                }

                LogLine("Copies file \"" + args[1] + "\" to \"" + args[2] + "\"");
                // Any failure here is swallowed, including a null directory for a root path, so
                // File.Copy below is where a missing or unwritable folder surfaces.
                var destinationFolderPath = Path.GetDirectoryName(args[2]);
                try
                {
                    if (!Directory.Exists(destinationFolderPath))
                    {
                        Directory.CreateDirectory(destinationFolderPath); 
                    }
                }
                catch (Exception) { }
                

                // Overwrites an existing destination. Exceptions are not caught and end the
                // process as unhandled.
                File.Copy(args[1], args[2], true);
            }
            else if (args[0] == "delete_file")
            {
                if (args.Length < 2)
                {
                    LogLine("Delete file arguments required: \"delete_file <file path>\"");
                    return;
                }

                // The existence check turns a missing file into a logged no-op rather than an
                // error.
                if (File.Exists(args[1]))
                {
                    LogLine("Deletes file \"" + args[1] + "\"");
                    File.Delete(args[1]);
                }
                else
                {
                    LogLine("Deletion of \"" + args[1] + "\" was skipped since it does not exist");
                }
            }
            else if (args[0] == "delete_service")
            {
                if (args.Length < 2)
                {
                    LogLine("Delete service arguments required: \"delete_service <service name>\"");
                    return;
                }

                DeleteService(args[1]);
            }
            else if (args[0] == "delete_runtime_service")
            {
                if (args.Length < 2)
                {
                    LogLine("Delete runtime service arguments required: \"delete_runtime_service <service name>\"");
                    return;
                }

                // Stops the service only when it is running. The 500 ms pause gives it time to
                // leave the running state before the delete; the result of StopService is not
                // checked.
                if (IsServiceRunning(args[1]))
                {
                    StopService(args[1]);
                    System.Threading.Thread.Sleep(500);
                }

                // Cleanup runs only when sc delete exits with 0 within five seconds. The wait
                // result is ignored, so cleanup starts after at most about 2.5 seconds either way.
                if (DeleteService(args[1]))
                {
                    WaitServiceDeleted(args[1]); 

                    //Default runtime data path
                    var commonAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tobii");
                    var runtimeFolder = Path.Combine(commonAppData, "Tobii Platform Runtime"); 

                    //Default log file path
                    var serviceId = args[1].Replace("Tobii", "").Replace("PRT_SIMULATOR", "SIMULATOR");
                    if (Directory.Exists(runtimeFolder))
                    {
                        // Searches only the top level of the runtime folder. A failed File.Delete
                        // throws out of Main unhandled.
                        Directory.GetFiles(runtimeFolder, "tobii_platform_runtime_log_" + serviceId + "*.*", SearchOption.TopDirectoryOnly).ToList().ForEach(File.Delete);  
                    }


                    //Default runtime data path
                    var instanceFolder = Path.Combine(runtimeFolder, serviceId);
                    if (Directory.Exists(instanceFolder))
                    {
                        Directory.Delete(instanceFolder, true); 
                    }

                    // Removes the runtime folder only when no files remain anywhere beneath it.
                    // Empty subfolders do not block this and are removed by the recursive delete.
                    if (Directory.Exists(runtimeFolder) && Directory.GetFiles(runtimeFolder, "*.*", SearchOption.AllDirectories).Length == 0)
                    {
                        Directory.Delete(runtimeFolder, true); 
                    }

                    // Uses the same rule one level up, so the shared vendor folder survives while
                    // any other product still keeps files in it.
                    if (Directory.Exists(commonAppData) && Directory.GetFiles(commonAppData, "*.*", SearchOption.AllDirectories).Length == 0)
                    {
                        Directory.Delete(commonAppData, true); 
                    }
                }
            }
            else if (args[0] == "pre_add_reference")
            {
                if (args.Length < 3)
                {
                    LogLine("Pre adding reference arguments required: \"pre_add_reference <addSoftwareId> <SoftwareVersionNumber>\"");
                    return;
                }

                string addSoftwareId = args[1];
                string softwareVersionNumberString = args[2];

                LogLine($"Pre adding AddSoftware reference to software '{addSoftwareId}' with version number '{softwareVersionNumberString}'...");

                try
                {
                    // The 64-bit view keeps a 32-bit process from being redirected to the
                    // WOW6432Node copy of the key. Writing under LocalMachine needs administrator
                    // rights; failures are caught below.
                    using (RegistryKey lmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    {
                        string key64 = $@"SOFTWARE\Microsoft\Windows\CurrentVersion\DeviceSetup\DeviceSoftware\{addSoftwareId}";
                        using (RegistryKey registryKey = lmKey.CreateSubKey(key64, RegistryKeyPermissionCheck.ReadWriteSubTree))
                        {
                            if (registryKey == null)
                            {
                                LogLine($"Could not create '{addSoftwareId}' key in registry.");
                                return;
                            }

                            //Set the version to fulfill the reference
                            var softwareVersionNumber = Version.Parse(softwareVersionNumberString);
                            var registryValue = (ulong)softwareVersionNumber.Major;
                            registryValue = (registryValue << 16) + (ulong)softwareVersionNumber.Minor;
                            registryValue = (registryValue << 16) + (ulong)softwareVersionNumber.Build;
                            registryValue = (registryValue << 16) + (ulong)softwareVersionNumber.Revision;
                            registryKey.SetValue("Version", registryValue, RegistryValueKind.QWord);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Only the message is logged, and the process still exits with code 0.
                    LogLine($"Failed to pre add AddSoftware reference. Error:'{exception.Message}'");
                }
            }
            else if (args[0] == "send_notification") 
            {
                if (args.Length < 2)
                {
                    LogLine("Send notification argument required: \"send_notification <notification string>\"");
                    return;
                }

                // The third argument is optional; when it is absent an empty parameter is passed.
                SendNotification(args[1], (args.Length == 2) ? string.Empty : args[2]);
            }
        }

        static void InitLogging()
        {
            // Clearing the listeners removes the default listener, so output goes only to stdout;
            // the false argument selects stdout over stderr. AutoFlush makes each line appear at
            // once, even when SendNotification ends the process abruptly.
            Trace.Listeners.Clear();
            var traceListener = new ConsoleTraceListener(false)
            {
                TraceOutputOptions = TraceOptions.DateTime | TraceOptions.ThreadId,
            };
            Trace.Listeners.Add(traceListener);
            Trace.AutoFlush= true;
        }

        /// <summary>
        /// Enumerates every service and compares names exactly, so a name with different casing
        /// reads as not installed.
        /// </summary>
        static bool IsServiceInstalled(string serviceName)
        {
            var services = ServiceController.GetServices();
            var service = services.FirstOrDefault(s => s.ServiceName == serviceName);
            return service != null;
        }

        /// <summary>
        /// The ServiceController constructor does not check that the service exists, but reading
        /// Status throws if it does not. That case is logged and reported as not running. A service
        /// that exists but is stopped returns false without the "not running" line.
        /// </summary>
        static bool IsServiceRunning(string serviceName)
        {
            try
            {
                var serviceController = new ServiceController(serviceName);
                return serviceController.Status == ServiceControllerStatus.Running;
            }
            catch (Exception exception)
            {
                LogLine(exception.Message);
            }
            
            LogLine("Service " + serviceName + " is not running.");
            return false;
        }

        /// <summary>
        /// Runs "sc stop" through the shell with the runas verb, which asks for elevation when the
        /// process is not already elevated. Quotes are removed from the name so it stays one quoted
        /// argument. Success means sc exited with 0 within five seconds. A declined elevation
        /// prompt throws, and the exception text is logged as the reason.
        /// </summary>
        static bool StopService(string serviceName)
        {
            var result = false;
            var reason = "";
            LogLine("Stopping windows service \"" + serviceName + "\"");
            try
            {
                var process = new Process();
                process.StartInfo.FileName = @"sc.exe";
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.Verb = @"runas";
                process.StartInfo.Arguments = "stop \"" + serviceName.Replace("\"", "") + "\"";
                process.Start();

                // Five seconds converted to 5000 ms for WaitForExit. On timeout the sc process is
                // left running and the result is false.
                var maxTimeMs = Convert.ToInt32(TimeSpan.FromSeconds(5).TotalMilliseconds);
                result = process.WaitForExit(maxTimeMs) && process.ExitCode == 0;
            }
            catch (Exception exception)
            {
                reason = exception.ToString();
            }

            LogLine("Windows service " + serviceName + " was " + (result ? "" : "not ('" + reason + "') ") + "stopped");
            return result;
        }

        /// <summary>
        /// Same pattern as StopService but with "sc delete". A service marked for deletion can stay
        /// listed for a while, which is why WaitServiceDeleted follows.
        /// </summary>
        static bool DeleteService(string serviceName)
        {
            var result = false;
            var reason = "";
            LogLine("Deleting windows service \"" + serviceName + "\"");
            try
            {
                var process = new Process();
                process.StartInfo.FileName = @"sc.exe";
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.Verb = @"runas";
                process.StartInfo.Arguments = "delete \"" + serviceName.Replace("\"", "") + "\"";
                process.Start();

                var maxTimeMs = Convert.ToInt32(TimeSpan.FromSeconds(5).TotalMilliseconds);
                result = process.WaitForExit(maxTimeMs) && process.ExitCode == 0;
            }
            catch (Exception exception)
            {
                reason = exception.ToString();
            }

            LogLine("Windows service " + serviceName + " was " + (result ? "" : "not ('" + reason + "') ") + "deleted");
            return result;
        }

        /// <summary>
        /// Sleeps before each of five checks, so it waits at most about 2.5 seconds. It returns
        /// true as soon as the service is no longer listed.
        /// </summary>
        static bool WaitServiceDeleted(string serviceName)
        {
            var count = 5;
            for (var ii = 0; ii < count; ii++)
            {
                System.Threading.Thread.Sleep(500);
                if (!IsServiceInstalled(serviceName))
                {
                    return true;
                }
            }
            return false;
        }
        
        
        #region Notification wrapper methods
        /// <summary>
        /// Looks only under the current user's Classes key, after removing any colons from the
        /// name. Null or empty input returns false.
        /// </summary>
        public static bool ProtocolExists(string protocolName)
        {
            if (string.IsNullOrEmpty(protocolName))
            {
                return false;
            }

            var key = protocolName.Replace(":", string.Empty);
            using (var registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Classes\\" + key))
            {
                return (registryKey != null);
            }
        }


        /// <summary>
        /// The protocol is the text before the first colon: "app:open" gives "app". A missing colon
        /// or an unregistered protocol ends the process with code 1.
        /// </summary>
        static void SendNotification(string notificationString, string parameter)
        {
            var separatorIndex = notificationString.IndexOf(':');
            if (separatorIndex == -1)
            {
                LogLine($"Could not deduct protocol from notification string '{notificationString}' (<protocol>:[<argument>]).");
                Environment.Exit(1);
            }

            var protocol = notificationString.Substring(0, separatorIndex);
            if (!ProtocolExists(protocol))
            {
                LogLine($"Could not find a registered protocol for {protocol}.");
                Environment.Exit(1);
            }

            // Shell-executes the whole notification string followed by a space and the parameter,
            // so the registered handler receives both.
            var process = new Process()
            {
                StartInfo =
                {
                    UseShellExecute = true,
                    FileName = notificationString + " " + parameter
                }
            };
            process.Start();

            try
            {
                LogLine("Has started to send notification...");
                // Waits up to five seconds for the handler. If Start launched no process,
                // WaitForExit throws InvalidOperationException, which is caught below.
                bool stopped = process.WaitForExit(5000);
                LogLine($"Notification was sent {(stopped ? "successfully." : " (timed out).")}, exit code = {process.ExitCode}");
            }
            catch (System.InvalidOperationException)
            {
                LogLine("No application related with protocol is installed.");
                Environment.Exit(1);
            }

            // Exits with 0 after the wait, whether the handler finished or timed out.
            Environment.Exit(0);
        }
#endregion
    }
}
