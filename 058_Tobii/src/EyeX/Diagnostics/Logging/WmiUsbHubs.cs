/*
 * Lists the USB hubs found by a Win32_USBHub WMI query and writes, for each hub, one dashed header
 * block and its regular properties into usbHubs.txt. The reporter passed to Harvest lives in the
 * inherited Logger only during the call.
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
    /// Win32_USBHub class: http://msdn.microsoft.com/en-us/library/aa394845(v=vs.85).aspx
    /// </para>
    /// </summary>
    public class WmiUsbHubs : AbstractWmiCollector
    {
        public WmiUsbHubs(string category) : base(category)
        {
        }

        public override void Harvest(string outputFolder, DataCollectorReporter logger)
        {
            Logger = logger;

            Log("Procssing USB hubs through WMI");

            try
            {
                // Both resources are disposed in reverse order when the block exits, so the writer
                // is flushed and closed even when enumeration throws.
                using (ManagementObjectSearcher wmi = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_USBHub"))
                using (StreamWriter writer = File.CreateText(Path.Combine(outputFolder, "usbHubs.txt")))
                {
                    foreach (ManagementObject queryObj in wmi.Get())
                    {
                        Log(String.Format(CultureInfo.InvariantCulture, @"Collecting USB hub information ""{0}""", queryObj.Path));

                        writer.WriteLine("-----------------------------------");
                        writer.WriteLine("Win32_USBHub instance");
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
                // A ManagementException from the query or the enumeration is reduced to its
                // message in the log, and the method carries on to its closing message.
                Log(e.Message);
            }

            Log("Done procssing USB hubs through WMI");

            Logger = null;
        }
    }
}
