/*
 * Queries WMI for Win32_USBController and writes a header plus all regular properties of each
 * controller into usbControllers.txt in the given output folder. Logging goes through the
 * inherited helpers while the reporter passed to Harvest is held in Logger. Logger is reset to
 * null once the harvest ends, whether it ends normally or after a handled WMI error.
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
    /// Win32_USBController class: http://msdn.microsoft.com/en-us/library/aa392300(v=vs.85).aspx
    /// </para>
    /// </summary>
    public class WmiUsbControllers : AbstractWmiCollector
    {
        public WmiUsbControllers(string category) : base(category)
        {
        }

        public override void Harvest(string outputFolder, DataCollectorReporter logger)
        {
            Logger = logger;

            Log("Procssing USB controllers through WMI");

            try
            {
                using (ManagementObjectSearcher wmi = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_USBController"))
                using (StreamWriter writer = File.CreateText(Path.Combine(outputFolder, "usbControllers.txt")))
                {
                    // Each controller returned becomes one block. If the query returns nothing,
                    // the file is still created but stays empty.
                    foreach (ManagementObject queryObj in wmi.Get())
                    {
                        Log(String.Format(CultureInfo.InvariantCulture, @"Collecting USB controller information ""{0}""", queryObj.Path));

                        writer.WriteLine("-----------------------------------");
                        writer.WriteLine("Win32_USBController instance");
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
                // Only WMI errors are caught here; other exception types propagate out of Harvest.
                Log(e.Message);
            }

            Log("Done procssing USB controllers through WMI");

            Logger = null;
        }
    }
}
