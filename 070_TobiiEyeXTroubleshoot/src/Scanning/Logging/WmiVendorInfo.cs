/*
 * Records the computer's manufacturer and model, as reported by WMI, into motherboard.txt. For
 * each Win32_ComputerSystem instance it writes a header, then a Mainboard line with Manufacturer
 * and Model, then all properties through PropertyToString. A ManagementException is logged and
 * reported as an error progress item; other exceptions reach the caller.
 */
using System.Globalization;
using System.IO;
using System.Management;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.Scanning.Logging
{
    public class WmiVendorInfo : AbstractWmiCollector
    {           
        public override void Harvest(string outputFolder, IReporter reporter)
        {
            reporter.AppendLogLine("Procssing motherboard info through WMI");
            try
            {
                using (var searcher = new ManagementObjectSearcher("\\root\\cimv2", "SELECT * FROM Win32_ComputerSystem"))
                {
                    // An existing motherboard.txt is overwritten each time this runs.
                    using (StreamWriter outfile = new StreamWriter(Path.Combine(outputFolder, "motherboard.txt")))
                    {
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            // The WMI path of each instance is logged before its properties are
                            // written.
                            reporter.AppendLogLine(string.Format(CultureInfo.InvariantCulture, "Collecting USB controller information \"{0}\"", obj.Path));
                            outfile.WriteLine("-----------------------------------");
                            outfile.WriteLine("Win32_ComputerSystem instance");
                            outfile.WriteLine("-----------------------------------");
                            // Composite formatting prints a null Manufacturer or Model as empty
                            // text. For example, a null Model leaves the line ending with the
                            // manufacturer followed by a space.
                            outfile.WriteLine(string.Format(CultureInfo.InvariantCulture, "Mainboard: {0} {1}", obj["Manufacturer"], obj["Model"]));
                            foreach (PropertyData prop in obj.Properties)
                            {
                                outfile.Write(PropertyToString(prop));
                            }
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                reporter.AppendLogLine("ManagementException: " + ex.Message);
                reporter.ReportProgress(new ProgressInfo(ScanningSteps.StatusServiceAndApplications, ProgressInfoType.Error, "ManagementException: ", ex));
            }

            reporter.AppendLogLine("Done procssing motherboard info through WMI");
        }
    }
}
