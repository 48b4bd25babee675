/*
 * Collects WMI data into text files for a diagnostic report. Each concrete collector runs one WQL
 * query, writes what it finds to a fixed file name inside outputFolder, and logs start,
 * per-instance and done lines through the reporter. The base class supplies PropertyToString,
 * which the desktop monitor and operating system collectors use to dump every property of each
 * instance. A ManagementException is logged and reported as an error progress item, and the done
 * line is still logged afterwards; other exceptions, such as file errors, are not caught here.
 */
using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Text;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.Scanning.Logging
{
    public abstract class AbstractWmiCollector : IDataCollector
    {
        public abstract void Harvest(string outputFolder, IReporter logger);

        /// <summary>
        /// Formats one WMI property as "Name: value" followed by a line break. A null name becomes
        /// UNNAMED, and a null value leaves only "Name: " before the break. Array values are
        /// written item by item, each followed by a space, so {1, 2} gives "Name: 1 2 " plus a
        /// newline.
        /// </summary>
        protected string PropertyToString(PropertyData thing)
        {
            var content = new StringBuilder();
            content.Append(String.Format(CultureInfo.InvariantCulture, "{0}: ", thing.Name ?? "UNNAMED"));
            if(thing.Value != null)
            {
                if (thing.IsArray)
                {
                    foreach (var item in (Array)thing.Value)
                    {
                        // Array items are formatted with the invariant culture, whereas a scalar
                        // value below uses its own ToString and so follows the current culture.
                        content.Append(String.Format(CultureInfo.InvariantCulture, "{0} ", item));
                    }

                    content.AppendLine(String.Empty);
                }
                else
                {
                    content.AppendLine(thing.Value.ToString());
                }
            }
            else
            {
                content.AppendLine(String.Empty);
            }

            return content.ToString();
        }
    }

    public class WmiDesktopMonitors : AbstractWmiCollector
    {
        public override void Harvest(string outputFolder, IReporter reporter)
        {
            reporter.AppendLogLine("Procssing desktop monitor setup through WMI");
            try
            {
                var objectScope = new ManagementScope(@"root\CIMV2");
                var query = "SELECT * FROM Win32_DesktopMonitor";
                 // The searcher and the writer are both disposed when the loop ends. The file is
                 // created, or overwritten, even when the query returns no monitors.
                 using (var objectSearcher = new ManagementObjectSearcher(objectScope, new ObjectQuery(query)))
                {
                    using (var monitorsDataFile = new StreamWriter(Path.Combine(outputFolder, "desktopMonitors.txt")))
                    {
                        foreach (ManagementObject monitor in objectSearcher.Get())
                        {
                         
                            reporter.AppendLogLine(string.Format(CultureInfo.InvariantCulture, @"Collecting monitor information ""{0}""", monitor.Path.Path));
                           
                            // Each instance starts with a three-line dashed header so that several
                            // monitors stay separable in one file.
                            monitorsDataFile.WriteLine(@"-----------------------------------");
                            monitorsDataFile.WriteLine(@"Win32_DesktopMonitor instance");
                            monitorsDataFile.WriteLine(@"-----------------------------------");

                            foreach (var prop in monitor.Properties) monitorsDataFile.Write(PropertyToString(prop));
                            // WMI system properties, the double-underscore ones such as the object
                            // path, are appended after the class properties.
                            foreach (var prop in monitor.SystemProperties) monitorsDataFile.Write(PropertyToString(prop));
                        }
                    }
                 }
            }
            catch (ManagementException mgmtException)
            {
                // Query or enumeration failures are logged and reported under the
                // StatusServiceAndApplications step, and Harvest then returns normally.
                reporter.AppendLogLine(@"ManagementException: " + mgmtException.Message);
                var progressInfo = new ProgressInfo(ScanningSteps.StatusServiceAndApplications, ProgressInfoType.Error, @"ManagementException: ", mgmtException);
                reporter.ReportProgress(progressInfo);
            }

            reporter.AppendLogLine(@"Done procssing desktop monitor setup through WMI");
        }

    }

    public class WmiHIDDevices : AbstractWmiCollector
    {
        public override void Harvest(string outputFolder, IReporter reporter)
        {
            reporter.AppendLogLine(@"Procssing HID devices through WMI");
            try
            {
                ManagementObjectCollection drivers;
                // The query uses the searcher's default scope and keeps only signed PnP drivers
                // whose Manufacturer matches the LIKE pattern. The resulting collection is
                // disposed by its own using block below.
                using (var objectSearcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_PnPSignedDriver WHERE Manufacturer LIKE ""%Tobii%""")) {
                    drivers = objectSearcher.Get();
                }
                using (drivers)
                using (var hidFile = new StreamWriter(Path.Combine(outputFolder, "hidDevices.txt")))
                {
                    {
                        hidFile.WriteLine(@"-----------------------------------");
                        hidFile.WriteLine(@"Win32_PnPSignedDriver HID devices");
                        hidFile.WriteLine(@"-----------------------------------");
                        foreach (var driver in drivers)
                        {
                            // Both values are read through null propagation, so a missing property
                            // yields null instead of throwing. Entries without a device name are
                            // skipped, while a null version is written as an empty field.
                            var name = driver.GetPropertyValue("DeviceName")?.ToString();
                            var version = driver.GetPropertyValue("DriverVersion")?.ToString();
                            if (!string.IsNullOrEmpty(name))
                            {
                                hidFile.WriteLine(@"Device name: {0}, driver version: {1}", name, version);
                            }
                        }
                        // The closing marker is written after the loop, so a file that contains it
                        // ran to completion, whether or not any drivers matched.
                        hidFile.WriteLine(@"---End Tobii HID devices---");
                    }
                }
            }
            catch (ManagementException mgmtException)
            {
                reporter.AppendLogLine(@"ManagementException: " + mgmtException.Message);
                var progressInfo = new ProgressInfo(ScanningSteps.StatusServiceAndApplications, ProgressInfoType.Error, @"ManagementException: ", mgmtException);
                reporter.ReportProgress(progressInfo);
            }

            reporter.AppendLogLine(@"Done procssing HID devices through WMI");
        }
    }

    public class WmiOperatingSystem : AbstractWmiCollector
    {
        public override void Harvest(string outputFolder, IReporter reporter)
        {
            reporter.AppendLogLine(@"Procssing operating system through WMI");
            try
            {
                var objectScope = new ManagementScope(@"root\CIMV2");
                var query = "SELECT * FROM Win32_OperatingSystem";
                using (var objectSearcher = new ManagementObjectSearcher(objectScope, new ObjectQuery(query)))
                {
                    using (var osFile = new StreamWriter(Path.Combine(outputFolder, "operatingSystem.txt")))
                    {
                        foreach (ManagementObject monitor in objectSearcher.Get())
                        {
                            // Here the ManagementPath itself is formatted, whereas the desktop
                            // monitor collector logs Path.Path.
                            reporter.AppendLogLine(string.Format(CultureInfo.InvariantCulture, @"Collecting operating system information ""{0}""", monitor.Path));

                            osFile.WriteLine(@"-----------------------------------");
                            osFile.WriteLine(@"Win32_OperatingSystem instance");
                            osFile.WriteLine(@"-----------------------------------");

                            // Only class properties are written here; system properties are left
                            // out, unlike in the desktop monitor dump.
                            foreach (var prop in monitor.Properties) osFile.Write(PropertyToString(prop));
                        }
                    }
                }
            }
            catch (ManagementException mgmtException)
            {
                reporter.AppendLogLine(@"ManagementException: " + mgmtException.Message);
                var progressInfo = new ProgressInfo(ScanningSteps.StatusServiceAndApplications, ProgressInfoType.Error, @"ManagementException: ", mgmtException);
                reporter.ReportProgress(progressInfo);
            }

            reporter.AppendLogLine(@"Done processing operating system through WMI");
        }
    }
}
