/*
 * Runs a WMI query for Win32_OperatingSystem and writes, for each instance returned, a header
 * block followed by all regular properties into operatingSystem.txt. Unlike the desktop monitor
 * collector, it does not write system properties. The reporter passed in is kept in the inherited
 * Logger only while Harvest runs.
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
    /// Win32_OperatingSystem class: http://msdn.microsoft.com/en-us/library/aa394239(v=vs.85).aspx
    /// </para>
    /// </summary>
    public class WmiOperatingSystem : AbstractWmiCollector
    {
        public WmiOperatingSystem(string category) : base(category)
        {
        }

        public override void Harvest(string outputFolder, DataCollectorReporter logger)
        {
            Logger = logger;

            Log("Procssing operating system through WMI");

            try
            {
                using (ManagementObjectSearcher wmi = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem"))
                using (StreamWriter writer = File.CreateText(Path.Combine(outputFolder, "operatingSystem.txt")))
                {
                    foreach (ManagementObject queryObj in wmi.Get())
                    {
                        // The ManagementPath object is formatted through its string conversion,
                        // which puts the instance's WMI path into the log message.
                        Log(String.Format(CultureInfo.InvariantCulture, @"Collecting operating system information ""{0}""", queryObj.Path));

                        writer.WriteLine("-----------------------------------");
                        writer.WriteLine("Win32_OperatingSystem instance");
                        writer.WriteLine("-----------------------------------");

                        foreach (var property in queryObj.Properties)
                        {
                            writer.Write(PropertyToString(property));
                        }
                    }
                }
            }
            catch (ManagementException e)
            {
                // A WMI failure is logged and swallowed. The using blocks still close the file,
                // which keeps whatever was written before the error.
                Log(e.Message);
            }

            Log("Done processing operating system through WMI");

            Logger = null;
        }
    }
}
