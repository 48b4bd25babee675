/*
 * Records the size and free space of each fixed drive, plus the count and totals, once at
 * construction under the common.disks prefix.
 */
using System;
using System.Globalization;
using System.IO;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Recorders.System
{
    public class DiskInfoRecorder : BaseRecorder
    {
        public DiskInfoRecorder(IStatistics statistics, ILogger logger) : base(statistics, logger, "common.disks")
        {
            RecordDiskInfo();
        }

        private void RecordDiskInfo()
        {
            var count = 0;
            long totalBytes = 0;
            long freeBytes = 0;
            foreach (var driveInfo in DriveInfo.GetDrives())
            {
                // Removable, network, optical and other non-fixed drives are skipped entirely.
                if (driveInfo.DriveType == DriveType.Fixed)
                {
                    try
                    {
                        // Reading sizes on an unready or unformatted drive throws, and that skips
                        // the drive's records.
                        var driveTotal = driveInfo.TotalSize;
                        totalBytes += driveTotal;
                        var driveFree = driveInfo.AvailableFreeSpace;
                        freeBytes += driveFree;
                        Record("drive.totalbytes", Level.GENERAL, count, driveTotal.ToString(CultureInfo.InvariantCulture));
                        Record("drive.freebytes", Level.GENERAL, count, driveFree.ToString(CultureInfo.InvariantCulture));
                        // count advances only after both records succeed, so drive indices stay
                        // contiguous. With fixed drives C, D (unreadable) and E, the records use
                        // indices 0 and 1, and count ends at 2.
                        count++;
                    }
                    catch (Exception e)
                    {
                        Logger.Debug("Can't get free space for drive. Probably not formatted. Ignoring.");
                        Logger.Debug(e.ToString());
                    }
                }
            }

            // Totals are sums over the readable drives, so 500 GB and 250 GB fixed drives give
            // totalbytes of 750 GB. With no readable drive, all three values are 0.
            Record("count", Level.GENERAL, count.ToString(CultureInfo.InvariantCulture));
            Record("totalbytes", Level.GENERAL, totalBytes.ToString(CultureInfo.InvariantCulture));
            Record("freebytes", Level.GENERAL, freeBytes.ToString(CultureInfo.InvariantCulture));
        }
    }
}
