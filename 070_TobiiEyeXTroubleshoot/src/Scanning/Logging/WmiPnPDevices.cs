/*
 * Dumps every Plug and Play entity that WMI reports into pnpDevices.txt in the given folder. For
 * each instance it writes a header and then all properties and system properties through
 * PropertyToString. It adds the registry LocationInformation value after the DeviceID property.
 * For devices whose Caption contains a fixed vendor string, it also dumps the non-null properties
 * of WMI relationship and related objects. A ManagementException ends the dump, is logged and is
 * reported as an error progress item; other exception types reach the caller.
 */
using System.IO;
using System.Management;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.Scanning.Logging
{
    /// <summary>
    /// Harvest all info about PnP devices connected to a computer.     
    /// </summary>    
    public class WmiPnPDevices : AbstractWmiCollector
    {                        
        public override void Harvest(string outputFolder, IReporter reporter)
        {
            reporter.AppendLogLine("Procssing PnP devices through WMI");
            try
            {
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity"))
                {
                    // StreamWriter replaces any existing file. If a WMI error occurs partway
                    // through, disposal still flushes the entries already written.
                    using (StreamWriter outfile = new StreamWriter(Path.Combine(outputFolder, "pnpDevices.txt")))
                    {
                        foreach (ManagementObject queryObj in searcher.Get())
                        {
                            outfile.WriteLine("-----------------------------------");
                            outfile.WriteLine("Win32_PnPEntity instance");
                            outfile.WriteLine("-----------------------------------");
                            foreach (PropertyData data in queryObj.Properties)
                            {
                                outfile.Write(PropertyToString(data));
                                // The registry lookup is tied to the DeviceID property, so the
                                // location line appears right after that property in the output.
                                if (data.Name.Equals("DeviceID"))
                                {
                                    // Add LocationInformation which seems to be very important on laptops in order to get the 
                                    // right usb hub the device is connected to.
                                    var deviceid = data.Value;
                                    if (deviceid != null)
                                    {
                                        // The WMI device ID is used as a path under the registry
                                        // Enum key. Registry.GetValue returns null when the key or
                                        // the value is missing, and in that case nothing is
                                        // written.
                                        var locationInformation = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\" + deviceid, "LocationInformation", null);
                                        if (locationInformation != null)
                                        {
                                            outfile.WriteLine("LocationInformation: " + locationInformation);
                                        }
                                    }
                                }
                            }

                            foreach (PropertyData data in queryObj.SystemProperties)
                            {
                                outfile.Write(PropertyToString(data));
                            }

                            // Only devices whose Caption contains the vendor string get the
                            // extended dump. GetRelationships and GetRelated each run further WMI
                            // queries for this device.
                            if (queryObj["Caption"] != null && queryObj["Caption"].ToString().Contains("Tobii"))
                            {
                                outfile.WriteLine("---Begin extended information Tobii device---");
                                foreach (var r in queryObj.GetRelationships())
                                {
                                    foreach (var p in r.Properties)
                                    {
                                        // Null-valued properties are skipped in both of the
                                        // related-object dumps.
                                        if (p.Value != null)
                                        {
                                            outfile.WriteLine("{0}: {1}", p.Name, p.Value);
                                        }
                                    }
                                }
                                foreach (ManagementBaseObject relation in queryObj.GetRelated())
                                {
                                    foreach (var p in relation.Properties)
                                    {
                                        if (p.Value != null)
                                        {
                                            outfile.WriteLine("{0}: {1}", p.Name, p.Value);
                                        }
                                    }             
                                }
                                outfile.WriteLine("---End extended information Tobii device---");
                            }
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                reporter.AppendLogLine("ManagementException: " + ex.Message);
                // The error is tagged with the StatusServiceAndApplications scanning step, and the
                // exception is attached.
                reporter.ReportProgress(new ProgressInfo(ScanningSteps.StatusServiceAndApplications, ProgressInfoType.Error, "ManagementException: ", ex));
            }

            reporter.AppendLogLine("Done procssing PnP devices through WMI");
        }
    }
}
