/*
 * Reads the Win32_ComputerSystem instance through WMI and records the machine's manufacturer and
 * model in motherboard.txt, followed by all regular properties of that instance. Harvest keeps the
 * given reporter in the inherited Logger only until it returns. A WMI failure is logged instead of
 * thrown.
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
    /// Win32_ComputerSystem class: http://msdn.microsoft.com/en-us/library/aa394102(v=vs.85).aspx
    /// </para>
    /// </summary>
    public class WmiVendorInfo : AbstractWmiCollector
    {
        public WmiVendorInfo(string category) : base(category)
        {
        }

        public override void Harvest(string outputFolder, DataCollectorReporter logger)
        {
            Logger = logger;

            Log("Procssing motherboard info through WMI");

            try
            {
                using (ManagementObjectSearcher wmi = new ManagementObjectSearcher(@"\root\cimv2", "SELECT * FROM Win32_ComputerSystem"))
                using (StreamWriter writer = File.CreateText(Path.Combine(outputFolder, "motherboard.txt")))
                {
                    foreach (ManagementObject queryObj in wmi.Get())
                    {
                        Log(String.Format(CultureInfo.InvariantCulture, @"Collecting USB controller information ""{0}""", queryObj.Path));

                        writer.WriteLine("-----------------------------------");
                        writer.WriteLine("Win32_ComputerSystem instance");
                        writer.WriteLine("-----------------------------------");
                        // The indexer reads the Manufacturer and Model properties by name, and a
                        // null value formats as an empty string. So a Manufacturer of M with a
                        // Model of X gives the line "Mainboard: M X".
                        writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "Mainboard: {0} {1}", queryObj["Manufacturer"], queryObj["Model"]));

                        foreach (var property in queryObj.Properties)
                        {
                       	    // The full property list that follows includes Manufacturer and Model
                       	    // again, each in the form that PropertyToString produces.
                       	    writer.Write(PropertyToString(property));
                        }
                    }
                }
            }
            catch (ManagementException e)
            {
                Log(e.Message);
            }

            Log("Done procssing motherboard info through WMI");

            Logger = null;
        }
    }
}
