/*
 * Enumerates each Plug and Play entity through WMI and writes its properties into pnpDevices.txt,
 * adding data from two other sources. For each device ID, it reads the matching key under the
 * registry Enum tree to add the LocationInformation value. For devices whose caption contains
 * Tobii, it dumps the associated and related WMI objects as an extended section. Logger is set
 * only for the span of Harvest, and a ManagementException ends the harvest with just a log
 * message.
 */
using Microsoft.Win32;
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
    /// Win32_PnPEntity class: http://msdn.microsoft.com/en-us/library/aa394353(v=vs.85).aspx
    /// </para>
    /// <para>
    /// System.Management namespace: http://msdn.microsoft.com/en-us/library/system.management.aspx
    /// </para>
    /// </summary>
    public class WmiPNPDevices : AbstractWmiCollector
    {
        public WmiPNPDevices(string category) : base(category)
        {
        }

        public override void Harvest(string outputFolder, DataCollectorReporter logger)
        {
            Logger = logger;

            Log("Procssing PnP devices through WMI");

            try
            {
                using (ManagementObjectSearcher wmi = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity"))
                using (StreamWriter writer = File.CreateText(Path.Combine(outputFolder, "pnpDevices.txt")))
                {
                    foreach (ManagementObject queryObj in wmi.Get())
                    {
                        Log(String.Format(CultureInfo.InvariantCulture, @"Collecting PnP information ""{0}""", queryObj.Path));

                        writer.WriteLine("-----------------------------------");
                        writer.WriteLine("Win32_PnPEntity instance");
                        writer.WriteLine("-----------------------------------");

                        foreach (var property in queryObj.Properties)
                        {
                            writer.Write(PropertyToString(property));

                            // Equals is an ordinal, case-sensitive comparison, so the registry
                            // lookup runs only for the property named exactly DeviceID. The
                            // LocationInformation line is written directly after that property's
                            // own output.
                            if (property.Name.Equals("DeviceID"))
                            {
                                var deviceId = property.Value;
                                if (deviceId != null)
                                {
                                    // A device ID of ROOT\X yields the key
                                    // HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\ROOT\X.
                                    // Registry.GetValue returns the null default when the value is
                                    // absent and null when the key does not exist. In both cases
                                    // no line is written.
                                    var regKeyPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + deviceId;
                                    var regValue = Registry.GetValue(regKeyPath, "LocationInformation", null);
                                    if (regValue != null)
                                    {
                                        writer.WriteLine("LocationInformation: " + regValue);
                                    }
                                }
                            }
                        }

                        foreach (var property in queryObj.SystemProperties)
                        {
                            writer.Write(PropertyToString(property));
                        }

                        // Contains is case-sensitive, so a caption that has only a lowercase
                        // "tobii" gets no extended section.
                        if (queryObj["Caption"] != null && queryObj["Caption"].ToString().Contains("Tobii"))
                        { // If this device is associated with Tobii we want to get a bit more detail
                            writer.WriteLine("---Begin extended information Tobii device---");
                            // GetRelationships yields the association instances that reference
                            // this device, and GetRelated yields the objects at the other end of
                            // those associations. Every property with a non-null name and value is
                            // printed as Name: Value, with no separator between one object and the
                            // next.
                            foreach (var relationship in queryObj.GetRelationships())
                            {
                                foreach (PropertyData prop in relationship.Properties)
                                {
                                    if (prop.Name != null && prop.Value != null)
                                    {
                                        writer.WriteLine("{0}: {1}", prop.Name, prop.Value);
                                    }
                                }
                            }
                            foreach (var relationship in queryObj.GetRelated())
                            {
                                foreach (PropertyData prop in relationship.Properties)
                                {
                                    if (prop.Name != null && prop.Value != null)
                                    {
                                        writer.WriteLine("{0}: {1}", prop.Name, prop.Value);
                                    }
                                }
                            }
                            writer.WriteLine("---End extended information Tobii device---");
                        }
                    }
                }
            }
            catch (ManagementException e)
            {
                Log(e.Message);
            }

            Log("Done procssing PnP devices through WMI");

            Logger = null;
        }
    }
}
