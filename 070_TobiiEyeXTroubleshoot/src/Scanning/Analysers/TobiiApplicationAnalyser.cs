/*
 * Gathers diagnostic material for one component and checks its runtime state. RunAnalysis first
 * hands log, settings, installer, dump and WMI folders, plus an exported Application event log, to
 * Packager and writes registry dumps. It then checks a Windows service and, only if that service
 * is running, polls for the listed processes and logs installed applications. That last step reads
 * Uninstall entries with a matching DisplayName, then alternates per-application registry reads
 * with a scan of installer dependency keys until no new ids appear. Those steps share
 * _installedTobiiApplications. Passed turns false on a stopped or missing service, a WMI failure,
 * or a process that never appears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;
using Tobii.EyeX.Troubleshoot.Scanning.Logging;
using Tobii.EyeX.Troubleshoot.Utils;

namespace Tobii.EyeX.Troubleshoot.Scanning.Analysers
{
    /// <summary>
    /// TobiiApplicationAnalyser collects troubleshoot data related to 
    /// Tobii applications and service.
    /// </summary>
    public class TobiiApplicationAnalyser : ComponentAnalyserBase, ITobiiApplicationAnalyser
    {
        /// <summary>
        /// Filled by LogInstalledTobiiApplicationsAndVersions, UpdateApplicationDependents and the
        /// dependency scan, which all look up ids here so that one id gets one entry.
        /// </summary>
        private readonly List<TobiiApplication> _installedTobiiApplications = new List<TobiiApplication>();
        private const string TrayProcessName = "Tobii.EyeX.Tray";

        // Sequence of processes names seen that at least must be running for interaction library to work.
        // Engine are dependent on the service and the TobiiApplcations and will only run if those are present.
        private readonly List<string> _processesToVerify = new List<string>() { "Tobii.EyeX.Engine", TrayProcessName, "Tobii.EyeX.Interaction" };

        /// <summary>
        /// Attached to every message sent through ReportMessage, ReportWarning and ReportError
        /// below.
        /// </summary>
        public override ScanningSteps ScanningStep => ScanningSteps.StatusServiceAndApplications;
 
        public override void Dispose()
        {
        }

        public override ComponentId ComponentId => ComponentId.TobiiApplicationsAndServices;

        /// <summary>
        /// File collection comes before the service check, so logs are packaged even when the
        /// service check makes the method return early.
        /// </summary>
        protected override void RunAnalysis(CancellationToken cancellationToken)
        {
            ReportMessage("Collect all logs...");

            //Get the Tobii Interaction folder from users local settings and save it
            // Include mod time is set to give analyser not too much data
            Packager.AddFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tobii", "Tobii Interaction"), new List<string> { "*.txt.*" }, "Tobii Interaction", true, 0, DateTime.Now.AddHours(-96));

            //Get the Tobii Interaction folder from the services folder and save it 
            Packager.AddFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tobii", "Tobii Interaction"), new List<string> { "*.txt.*" }, "Tobii Service", true, 0, DateTime.Now.AddHours(-96));

            // The cutoff, now minus 96 hours, is four days back and matches the one passed for the
            // other dated folders.
            Packager.AddFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tobii", "Tobii GameHub", "Logs"), new List<string> { "*.txt.*" }, @"Tobii Game Hub\Logs", true, 0, DateTime.Now.AddHours(-96));
            // Unlike the log folders, the settings folder goes to Packager as a single zip file
            // with the given name.
            Packager.AddFolderAsZipFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tobii", "Tobii GameHub", "Settings"), @"Tobii Game Hub\Settings", "TobiiGameHubSettings.zip", false);
            Packager.AddFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SquirrelTemp"), new List<string> { "*.*" }, @"Tobii Game Hub\Installer");

            // Path.Combine with one argument returns the temp path unchanged, so this reads the
            // temp folder itself, filtered by the file name pattern.
            Packager.AddFolder(Path.Combine(Path.GetTempPath()), new List<string> { @"Tobii_Eye_Tracking_20*.log" }, "Tobii Installer", false, 40);

            // Get the TetServer logs
            Packager.AddFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TetServer"), new List<string> { "*.*" }, "Tet Server");

            // The nested folder is added on its own, under a sub-entry of the "Tet Server" entry.
            Packager.AddFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TetServer", "lite"), new List<string> { "*.*" }, @"Tet Server\Tet Server Lite");

            #region WMI and event log
            // CollectWmiInfo writes its files under the tool's own log path and is called before
            // that folder is handed to Packager.
            var outputFolder = Path.Combine(FilePathUtil.GetLogFilePath(), "Wmi");
            CollectWmiInfo(outputFolder);
            Packager.AddFolder(outputFolder, new List<string> { "*.txt.*" }, "Wmi", true, 0, DateTime.Now.AddHours(-96));
            #endregion

            // get DMTF logs
            Packager.AddFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tobii", "HelloDMFT"), new List<string> { "Log*.txt.*" }, "Hello DMTF");

            //Get the Tobii sensor driver logs
            Packager.AddFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tobii", "Tobii Driver"), new List<string> { "*.txt.*" }, "Driver");

            //Get crash dumps
            Packager.AddFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tobii", "Crashdumps"), new List<string> { "*.dmp.*" }, "Crash dumps", false, 0, DateTime.Now.AddHours(-96));

            //Get Tobii sensor firmware log
            Packager.AddFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Publishers", "938j9n42r2qmg", "Logs"), new List<string> { "*.*" }, "Tobii Eye Tracking Portal");


            // send the event log
            DumpEventLog();

            // Writes to this analyser's log, not to a file.
            LogBundleInfoFromRegistry();

            // Static, and writes through its own FileReporter to PersistedData.txt instead of this
            // analyser's log.
            LogAllTobiiRegistryData();

            ReportMessage("Check status of Tobii Service...");
            // A stopped or missing service ends the analysis here, so the process checks and the
            // installed-application listing are skipped.
            if (!VerifyTobiiServiceIsRunning())
            {
                ReportError("Tobii Service is not running");
                Passed = false;
                return;
            }

            ReportMessage("Check status of Tobii Applications...");
            foreach (var processName in _processesToVerify)
            {
                // Cancellation between names stops the loop and also skips the
                // installed-application listing, leaving Passed as it stands.
                if (cancellationToken.IsCancellationRequested) { return; }

                // On stack generation 3 or later the tray process is not checked, so only the
                // other two names are verified.
                if (processName == TrayProcessName && IsEyeXBundleAtLeastVersion3()) continue;

                var running = VerifyProcessIsRunning(processName, cancellationToken);
                if (!running)
                {
                    ReportError($"Process {processName} is not running");
                    // The loop keeps going after a miss, so every missing process gets its own
                    // error.
                    Passed = false;
                }
            }
            LogInstalledTobiiApplicationsAndVersions();
        }

        private bool IsEyeXBundleAtLeastVersion3()
        {
            // StackGenerationNumber is compared as a number; any value from 3 upward counts.
            return RegistryHelper.StackGenerationNumber() >= 3;
        }

        private void LogBundleInfoFromRegistry()
        {
            // Each registry value sits in its own try, so a failure reading the family still lets
            // the version be logged.
            try
            {
                AppendLogLine("Tobii Bundle Family: " + RegistryHelper.GetBundleFamily());
            }
            catch (Exception ex)
            {
                AppendLogLine("Exception when trying to get bundle family information from registry - " + ex);
            }
            try
            {
                AppendLogLine("Tobii Bundle Version: " + RegistryHelper.GetBundleVersion(true));
            }
            catch (Exception ex)
            {
                AppendLogLine("Exception when trying to get bundle version from registry - " + ex);
            }
        }

        private void CollectWmiInfo(string outputFolder)
        {
            // Each collector is given the output folder and this analyser as its reporter.
            var wmiCollectors = new List<IDataCollector>
                                    {
                                        new WmiVendorInfo(),
                                        new WmiDesktopMonitors(),
                                        new WmiOperatingSystem(),
                                        new WmiPnPDevices(),
                                        new WmiHIDDevices(),
                                        new WmiUsbControllers(),
                                        new WmiUsbHubs(),
                                    };

            // A single try wraps every collector, so an exception from one skips the rest and
            // fails the run.
            try
            {
                if (!Directory.Exists(outputFolder))
                {
                    Directory.CreateDirectory(outputFolder);
                }

                foreach (var collector in wmiCollectors)
                {
                    collector.Harvest(outputFolder, this);
                }
            }
            catch (Exception e)
            {
                AppendLogLine(e.Message);
                ReportError(e.Message, e);
                Passed = false;
            }
        }

        private void DumpEventLog()
        {
            // A file left from an earlier run is deleted first, so the Exists check at the end
            // reflects this export only.
            var eventLogFile = new FileInfo(Path.Combine(FilePathUtil.GetLogFilePath(), "EventLog.evtx"));
            try
            {
                if (eventLogFile.Exists)
                {
                    eventLogFile.Delete();
                }

                // Write query XML. See https://msdn.microsoft.com/en-us/library/system.diagnostics.eventing.reader.eventlogsession.exportlogandmessages(v=vs.110).aspx query specification
                // and event xml schema looks something like this: https://msdn.microsoft.com/en-us/library/windows/desktop/aa385201(v=vs.85).aspx
                const string queryTemplate =
                    "<QueryList><Query Id=\"0\" Path=\"{0}\"> " +
                        "<Select Path=\"{0}\"> *[System[TimeCreated[timediff(@SystemTime)&lt;= {1}]]]</Select>" +
                    "</Query></QueryList> ";
                const string queryLogName = "Application";

                // Get 48-hours of logs .
                var query = string.Format(queryTemplate, queryLogName, 172800000);

                using (var eventLogSession = new EventLogSession())
                {
                    // false turns off tolerance of query errors, and en-US sets the culture used
                    // to render event messages.
                    eventLogSession.ExportLogAndMessages("Application", PathType.LogName, query, eventLogFile.FullName, false, new CultureInfo("en-US"));
                }
            }
            catch (EventLogException e)
            {
                // An EventLogException is only logged and not reported as a warning; the file is
                // still packaged below if it was written.
                AppendLogLine("Event log dumped, but process was started without admin rights and an (irrelevant) exception was thrown." + e);
            }
            catch (Exception e)
            {
                ReportWarning("Error occurred while saving event log:", e);
            }

            //  Only attempt to send in  file if the file was created/exists
            if (eventLogFile.Exists)
            {
                // Added straight to Packager.Files rather than through AddFolder, because it is a
                // single file.
                Packager.Files.Add(eventLogFile.FullName);
            }
        }

        private bool VerifyTobiiServiceIsRunning()
        {
            // Status throws InvalidOperationException when no service with this name exists, and
            // the catch below handles that case.
            var tobiiServiceController = new ServiceController("Tobii Service");
            try
            {
                // Tobii Service is an "on demand/automatic" service so check if it can run.
                var serviceControllerStatus = tobiiServiceController.Status;
                AppendLogLine($"Tobii Service status is {serviceControllerStatus}");
                // Only Running counts; Stopped, StartPending and the other states all return
                // false.
                var isRunning = serviceControllerStatus == ServiceControllerStatus.Running;
                if (isRunning)
                {
                    ReportMessage("Tobii Service is running");
                }
                return isRunning;
            }
            catch (InvalidOperationException ex)
            {
                AppendLogLine("Tobii Service is not installed");
                ReportError("Tobii Service is not installed", ex);
                // Also lowers Passed here, although RunAnalysis will do the same when this returns
                // false.
                Passed = false;
            }
            finally
            {
                tobiiServiceController.Dispose();
            }
            // Reached only through the catch, after finally has disposed the controller.
            return false;
        }

        private bool VerifyProcessIsRunning(string processName, CancellationToken cancellationToken)
        {
            // Polls up to 10 times, 200 ms apart, so about 2 seconds at most per name; a process
            // that starts within that window still counts as running.
            for (var i = 0; i < 10; i++)
            {
                // Matches by process name without the .exe extension; one instance is enough.
                var processes = Process.GetProcessesByName(processName);
                if (processes.Any())
                {
                    AppendLogLine($"Process {processName} is running");
                    return true;
                }

                // Checked before the sleep so that cancellation stops the wait within one 200 ms
                // step.
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                Thread.Sleep(200);
            }
            return false;
        }

        private void LogInstalledTobiiApplicationsAndVersions()
        {
            _installedTobiiApplications.Clear();
            var applicationIds = new List<string>();
            try
            {
                // FindTobiiApplicationsInRegistry is an iterator, so its registry reads run during
                // AddRange inside this try. A failure in one view still leaves the ids already
                // yielded and lets the other view be read.
                applicationIds.AddRange(FindTobiiApplicationsInRegistry(RegistryView.Registry32));
            }
            catch (Exception ex)
            {
                ReportWarning("Failed to read uninstall information for installed tobii applications", ex);
            }
            try
            {
                applicationIds.AddRange(FindTobiiApplicationsInRegistry(RegistryView.Registry64));
            }
            catch (Exception ex)
            {
                ReportWarning("Failed to read uninstall information for installed tobii applications", ex);
            }

            _installedTobiiApplications.Clear();
            // Each id starts with empty name, version and uninstall string, which
            // UpdateApplicationInfoFromRegistry fills in.
            _installedTobiiApplications.AddRange(applicationIds.Select(id => new TobiiApplication(id, "", "", "")).ToList());

            // Traverse the dependency tree to find all installed applications
            var applicationsInDependencyTreeCount = 0;
            // Loops until a pass finds nothing new. Example: start with A and B.
            // UpdateApplicationDependents finds C depending on A and appends it, and the for
            // loop's Count bound processes C in the same pass. The count then becomes 3. The scan
            // appends D, on which C depends, so 3 < 4 and a second pass reprocesses all four. If
            // that scan adds nothing, the count stays 4 and the loop ends.
            while (applicationsInDependencyTreeCount < _installedTobiiApplications.Count)
            {
                // Traverse found applications' dependency tree to find any other applications
                for (var i = 0; i < _installedTobiiApplications.Count; i++)
                {
                    UpdateApplicationInfoFromRegistry(_installedTobiiApplications[i]);
                }
                // Set after the for loop, so ids appended during it do not force another pass;
                // only ids from the scan below do.
                applicationsInDependencyTreeCount = _installedTobiiApplications.Count;

                // Update the found applications' dependents
                var placedDependents = ScanRegistryForInstalledApplicationDependencies();
                // ScanRegistry returns each new component id at most once, even when it has
                // several known dependents.
                _installedTobiiApplications.AddRange(placedDependents);
            }

            // Each application prints as its id, then name and version, then uninstall string,
            // then any dependencies indented four spaces, then a blank line.
            AppendLogLine(string.Empty);
            AppendLogLine("Installed Tobii applications information: ");
            foreach (var installedTobiiApplication in _installedTobiiApplications)
            {
                AppendLogLine(installedTobiiApplication.Id);
                AppendLogLine($"{installedTobiiApplication.Name},  version: {installedTobiiApplication.CurrentVersion}");
                AppendLogLine(installedTobiiApplication.UninstallString);
                if (installedTobiiApplication.Dependencies.Any())
                {
                    AppendLogLine("dependencies:");
                    foreach (var dependency in installedTobiiApplication.Dependencies)
                    {
                        AppendLogLine($"    {dependency.Id}    {dependency.Name}    version:{dependency.CurrentVersion}");
                    }
                }
                AppendLogLine(string.Empty);
            }
        }

        private static void LogAllTobiiRegistryData()
        {
            // Lines go to a separate FileReporter rather than this analyser's log, and are written
            // out by the WriteToFile call at the end.
            var reporter = new FileReporter("PersistedData.txt");
            reporter.AppendLogLine("Data stored in HKEY_CURRENT_USER\\Software\\Tobii :");
            // Both sections open the 32-bit view, which for HKEY_LOCAL_MACHINE is the WOW6432Node
            // branch on 64-bit Windows. A missing key gives null, and LogRegistryTreeLevel then
            // logs nothing.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            using (var tobiiKey = key.OpenSubKey(@"Software\Tobii", false))
            {
                LogRegistryTreeLevel(tobiiKey, 1, logLine => reporter.AppendLogLine(logLine));
            }
            reporter.AppendLogLine(string.Empty);

            reporter.AppendLogLine(@"Data stored in HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Tobii :");
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var tobiiKey = key.OpenSubKey(@"Software\Tobii", false))
            {
                LogRegistryTreeLevel(tobiiKey, 1, logLine => reporter.AppendLogLine(logLine));
            }
            reporter.AppendLogLine(string.Empty);

            reporter.WriteToFile();
        }

        private static void LogRegistryValue(string key, string value, int level, Action<string> logger)
        {
            // Indents two spaces per level, so a level 2 value gets four spaces.
            logger.Invoke($"{new string(' ', (level * 2))}{key} = {value}");
        }

        /// <summary>
        /// Depth-first: it logs all values of a key first, then each subkey name at the current
        /// indent, followed by that subkey's contents one level deeper.
        /// </summary>
        private static void LogRegistryTreeLevel(RegistryKey registryKey, int level, Action<string> logger)
        {
            if (registryKey == null)
            {
                return;
            }

            foreach (var valueName in registryKey.GetValueNames())
            {
                // A value that disappears between GetValueNames and GetValue comes back as an
                // empty string.
                LogRegistryValue(valueName, RegistryValueAsString(registryKey.GetValue(valueName, string.Empty)), level, logger);
            }

            foreach (var subKeyName in registryKey.GetSubKeyNames())
            {
                // If OpenSubKey returns null, the subkey name is still printed and the recursive
                // call returns at its null check.
                using (var subKey = registryKey.OpenSubKey(subKeyName))
                {
                    logger($"{new string(' ', (level * 2))}{subKeyName} :");
                    LogRegistryTreeLevel(subKey, level + 1, logger);
                }
            }
        }

        /// <summary>
        /// BitConverter output is dash-separated hex. A 200-byte value prints its first 160 bytes
        /// followed by "... (200 bytes in total)".
        /// </summary>
        private static string RegistryValueAsString(object registryValue)
        {
            // Try our hardest to present binary values in an okay way, trimming large values
            if (registryValue is byte[])
            {
                var value = registryValue as byte[];
                if (value.Length <= 160)
                {
                    return BitConverter.ToString(value);
                }
                return BitConverter.ToString(value, 0, 160) + $"... ({value.Length} bytes in total)";
            }
            return registryValue.ToString();
        }

        /// <summary>
        /// Fetches Tobii applications installed from the registry.
        /// </summary>
        /// <param name="regView"></param>
        /// <returns></returns>
        private IEnumerable<string> FindTobiiApplicationsInRegistry(RegistryView regView)
        {
            // Runs lazily, and the base and Uninstall keys stay open until enumeration finishes or
            // is abandoned.
            using (var hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regView))
            using (var uninstallsKey = hklmKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                if (uninstallsKey == null)
                {
                    yield break;
                }
                foreach (var appKeyName in uninstallsKey.GetSubKeyNames())
                {
                    using (var uninstallKey = uninstallsKey.OpenSubKey(appKeyName))
                    {
                        try
                        {
                            // A missing DisplayName becomes an empty string and is skipped;
                            // Contains is case-sensitive.
                            var displayName = uninstallKey.GetValue("DisplayName") as string ?? string.Empty;
                            if (!displayName.Contains("Tobii"))
                            {
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            // After a failed read the key is not skipped; it falls through and its
                            // id is still yielded.
                            ReportWarning($"Failed to read uninstall information for the application ({appKeyName})", ex);
                        }

                        // Strips edge braces from the key name, so "{X}" yields "X".
                        yield return appKeyName.Split('\\').Last().TrimStart('{').TrimEnd('}');
                    }
                }
            }
        }

        /// <summary>
        /// Fetches application information (name, version, current version, etc.) from the registry.
        /// </summary>
        /// <param name="tobiiApplication">Target Tobii application.</param>
        private void UpdateApplicationInfoFromRegistry(TobiiApplication tobiiApplication)
        {
            // The 64-bit view is read only when the 32-bit call returns false, either because the
            // key is missing or because reading failed.
            if (!UpdateApplicationInfoFromRegistry(tobiiApplication, RegistryView.Registry32))
            {
                UpdateApplicationInfoFromRegistry(tobiiApplication, RegistryView.Registry64);
            }
        }

        private bool UpdateApplicationInfoFromRegistry(TobiiApplication tobiiApplication, RegistryView regView)
        {
            try
            {
                var appExists = true;
                // construct the string for the registry key that contains uninstall information for this application by application id
                var uninstallKey = $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{{{tobiiApplication.Id}}}";
                using (var hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regView))
                using (var tobiiKey = hklmKey.OpenSubKey(uninstallKey))
                {
                    if (tobiiKey == null)
                    {
                        appExists = false;
                    }
                    else
                    {
                        tobiiApplication.Name = tobiiKey.GetValue("DisplayName") as string ?? string.Empty;
                        tobiiApplication.CurrentVersion = tobiiKey.GetValue("DisplayVersion") as string ?? string.Empty;
                        tobiiApplication.UninstallString = tobiiKey.GetValue("UninstallString") as string ?? string.Empty;
                    }
                }
                // Runs even when the Uninstall key is missing in this view, so an id found only in
                // the 64-bit view has its dependents read twice. The duplicate checks in
                // UpdateApplicationDependents keep that harmless.
                UpdateApplicationDependents(tobiiApplication);
                return appExists;
            }
            catch (Exception ex)
            {
                ReportWarning("Failed to read uninstall information for installed tobii applications", ex);
                return false;
            }
        }

        /// <summary>
        /// Fetches dependents information from the registry for the given application.
        /// Creates a placeholder object for the dependents if they do not already exist.
        /// </summary>
        /// <param name="application">Target application.</param>
        private void UpdateApplicationDependents(TobiiApplication application)
        {
            // construct the string for the registry key that contains dependency information for this application
            var dependenciesRegKey = $@"Installer{Path.DirectorySeparatorChar}Dependencies{Path.DirectorySeparatorChar}{{{application.Id}}}{Path.DirectorySeparatorChar}Dependents";
            // Each subkey under HKCR Installer\Dependencies\{id}\Dependents names an application
            // that depends on this one. Path.DirectorySeparatorChar is the backslash on Windows.
            using (var regKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
            using (var key = regKey.OpenSubKey(dependenciesRegKey))
            {
                if (key == null)
                {
                    return;
                }

                foreach (var keyName in key.GetSubKeyNames())
                {
                    var depId = keyName.TrimStart('{').TrimEnd('}');
                    // A dependent not yet known is appended as a placeholder. The caller's
                    // index-based for loop then reaches and updates it in the same pass.
                    var dependant = _installedTobiiApplications.FirstOrDefault(a => a.Id == depId);
                    if (dependant == null)
                    {
                        dependant = new TobiiApplication(depId, "", "", "");
                        _installedTobiiApplications.Add(dependant);
                    }
                    // Links each dependency at most once, even when the same pair is reached
                    // through both registry views or on a later pass.
                    if (dependant.Dependencies.All(d => d.Id != application.Id))
                    {
                        dependant.Dependencies.Add(application);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches installed applications and their dependents from the registry.
        /// </summary>
        /// <returns>List of <see cref="TobiiApplication"/>.</returns>
        private IEnumerable<TobiiApplication> ScanRegistryForInstalledApplicationDependencies()
        {
            // Does the reverse of UpdateApplicationDependents: it looks for not-yet-known
            // components that a known application depends on. Each one found is returned as a
            // placeholder for the caller to append.
            var placedDependents = new List<TobiiApplication>();
            try
            {
                // Construct the string for the registry key that contains dependents information
                const string dependentsRegKey = @"Installer\Dependencies";
                using (var regKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
                using (var key = regKey.OpenSubKey(dependentsRegKey))
                {
                    if (key == null)
                    {
                        return placedDependents;
                    }

                    // Get id of each component of dependent
                    foreach (var keyName in key.GetSubKeyNames())
                    {
                        var thisComponentId = keyName.TrimStart('{').TrimEnd('}');
                        // Known ids are skipped, so this pass returns only new ones.
                        if (!_installedTobiiApplications.Any(c => c.Id == thisComponentId))
                        {
                            try
                            {
                                using (var tobiiKey = key.OpenSubKey(keyName))
                                {
                                    // continue leaves the using blocks and the try and moves on to
                                    // the next component key.
                                    if (tobiiKey == null)
                                    {
                                        continue;
                                    }

                                    // Get all the applications that dependent is dependency to
                                    using (var tobiiSubKey = tobiiKey.OpenSubKey("Dependents"))
                                    {
                                        if (tobiiSubKey == null)
                                        {
                                            continue;
                                        }

                                        foreach (var subKeyName in tobiiSubKey.GetSubKeyNames())
                                        {
                                            var depId = subKeyName.TrimStart('{').TrimEnd('}');
                                            if (_installedTobiiApplications.Any(c => c.Id == depId))
                                            {
                                                // Create dependent
                                                placedDependents.Add(new TobiiApplication(thisComponentId, "", "", ""));
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure here only skips this one component key.
                                ReportWarning($"Failed to read uninstall information for installed tobii application ({keyName})", ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An outer failure returns whatever was collected before it.
                ReportWarning("Failed to read dependencies information for installed tobii applications", ex);
            }
            return placedDependents;
        }

        private void ReportMessage(string message)
        {
            // Tagged with this analyser's step, unlike the base class start and done messages,
            // which use None.
            ReportProgress(new ProgressInfo(ScanningSteps.StatusServiceAndApplications, ProgressInfoType.Message, message));
        }

        private void ReportWarning(string message, Exception ex = null)
        {
            ReportProgress(new ProgressInfo(ScanningSteps.StatusServiceAndApplications, ProgressInfoType.Warning, message, ex));
        }

        private void ReportError(string message, Exception ex = null)
        {
            ReportProgress(new ProgressInfo(ScanningSteps.StatusServiceAndApplications, ProgressInfoType.Error, message, ex));
        }
    }

}
