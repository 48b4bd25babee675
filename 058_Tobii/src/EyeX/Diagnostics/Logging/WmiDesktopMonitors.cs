/*
 * Queries WMI for each Win32_DesktopMonitor instance and writes that instance's regular and system
 * properties into desktopMonitors.txt in the output folder. Progress goes through the inherited
 * logging helpers. The reporter is held in the inherited Logger property only for one Harvest call
 * and is set back to null afterwards, so the instance keeps no reporter between calls.
 */
using Tobii.Tech.NETCommon.Logging;
using System;
using System.Management;
using System.IO;
using System.Globalization;

namespace Tobii.EyeX.Diagnostics.Logging
{
    /// <summary>
    /// Links for key points:
    /// <para>
    /// Win32_DesktopMonitor class: http://msdn.microsoft.com/en-us/library/aa394122(v=vs.85).aspx
    /// </para>
    /// </summary>
    public class WmiDesktopMonitors : AbstractWmiCollector
    {
        public WmiDesktopMonitors(string category) : base(category)
        {
        }

        /// <summary>
        /// The output file is created before the query runs, so a failed query still leaves a
        /// desktopMonitors.txt, possibly empty. File.CreateText replaces any earlier file of that
        /// name.
        /// </summary>
        public override void Harvest(string outputFolder, DataCollectorReporter logger)
        {
            Logger = logger;

            Log("Procssing desktop monitor setup through WMI");

            try
            {
                using (ManagementObjectSearcher wmi = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DesktopMonitor"))
                using (StreamWriter writer = File.CreateText(Path.Combine(outputFolder, "desktopMonitors.txt")))
                {
                    foreach (ManagementObject queryObj in wmi.Get())
                    {
                        Log(String.Format(CultureInfo.InvariantCulture, @"Collecting monitor information ""{0}""", queryObj.Path.Path));

                        writer.WriteLine("-----------------------------------");
                        writer.WriteLine("Win32_DesktopMonitor instance");
                        writer.WriteLine("-----------------------------------");

                        foreach (var property in queryObj.Properties)
                        {
                            writer.Write(PropertyToString(property));
                        }

                        // System properties are the WMI double-underscore metadata, such as the
                        // class name and the object path. This collector writes them after the
                        // regular properties.
                        foreach (var property in queryObj.SystemProperties)
                        {
                            writer.Write(PropertyToString(property));
                        }
                    }
                }
            }
            catch (ManagementException e)
            {
                // Only ManagementException is handled here, so a WMI failure is logged and the
                // closing message still runs. IO errors and other exceptions propagate to the
                // caller.
                Log(e.Message);
            }

            Log("Done procssing desktop monitor setup through WMI");

            Logger = null;
        }
    }
}
