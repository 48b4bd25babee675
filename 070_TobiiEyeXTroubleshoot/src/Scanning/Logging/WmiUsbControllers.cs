/*
 * Writes every USB controller that WMI reports to usbControllers.txt, one header plus all
 * properties per instance, formatted by the inherited PropertyToString. The WMI path of each
 * controller is also logged through the reporter. A ManagementException ends the dump, is logged
 * and is reported as an error progress item; other exceptions propagate to the caller.
 */
using System.Globalization;
using System.IO;
using System.Management;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.Scanning.Logging
{
    public class WmiUsbControllers : AbstractWmiCollector
    {
        public override void Harvest(string outputFolder, IReporter reporter)
        {
            reporter.AppendLogLine("Procssing USB controllers through WMI");
            try
            {
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_USBController"))
                {
                    // An existing usbControllers.txt is overwritten each time this runs, and
                    // entries written before an error are kept.
                    using (StreamWriter outfile = new StreamWriter(Path.Combine(outputFolder, "usbControllers.txt")))
                    {
                        foreach (ManagementObject queryObj in searcher.Get())
                        {
                            // Invariant culture keeps the logged line independent of the machine's
                            // locale.
                            reporter.AppendLogLine(string.Format(CultureInfo.InvariantCulture, "Collecting USB controller information \"{0}\"", queryObj.Path));
                            outfile.WriteLine("-----------------------------------");
                            outfile.WriteLine("Win32_USBController instance");
                            outfile.WriteLine("-----------------------------------");
                            foreach (PropertyData prop in queryObj.Properties)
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
                // The error is reported under the StatusServiceAndApplications scanning step, with
                // the exception attached.
                reporter.ReportProgress(new ProgressInfo(ScanningSteps.StatusServiceAndApplications, ProgressInfoType.Error, "ManagementException: ", ex));
            }

            reporter.AppendLogLine("Done procssing USB controllers through WMI");
        }
    }
}
