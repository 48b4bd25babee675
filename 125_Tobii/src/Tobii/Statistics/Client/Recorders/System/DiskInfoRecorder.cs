/*
 * Records disk capacity once, at construction. For each fixed drive that can be read, it records
 * that drive's total and free bytes under a running index, then the number of such drives and the
 * summed totals. Removable, network and optical drives are skipped.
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
        public DiskInfoRecorder(IStatistics statistics, ILogger logger)
            : base(statistics, logger, "common.disks")
        {
            RecordDiskInfo();
        }

        private void RecordDiskInfo()
        {
            int count = 0;
            long total = 0L;
            long free = 0L;
            
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                // Only DriveType.Fixed counts; a drive that throws while being read is logged at
                // debug level and gets no index.
                if (driveInfo.DriveType == DriveType.Fixed)
                {
                    try
                    {
                        long driveTotal = driveInfo.TotalSize;
                        total += driveTotal;
                        long driveFree = driveInfo.AvailableFreeSpace;
                        free += driveFree;

                        // The per-drive values are that drive's own size and free space.
                        Record("drive.totalbytes", Level.GeneralStats, count, driveTotal.ToString(CultureInfo.InvariantCulture));
                        Record("drive.freebytes", Level.GeneralStats, count, driveFree.ToString(CultureInfo.InvariantCulture));

                        // The index only advances after a drive is recorded, so indices stay
                        // contiguous: with fixed drives C, D and E where D throws, C is 0 and E is
                        // 1.
                        ++count;
                    } 
                    catch(Exception exception) 
                    {
                        Logger.Debug("Can't get free space for drive. Probably not formatted. Ignoring.");
                        Logger.Debug(exception.ToString());
                    }
                }
            }
            
            // Invariant culture keeps the numbers free of locale group separators, e.g.
            // 500107862016 rather than 500,107,862,016.
            Record("count", Level.GeneralStats, count.ToString(CultureInfo.InvariantCulture));
            Record("totalbytes", Level.GeneralStats, total.ToString(CultureInfo.InvariantCulture));
            Record("freebytes", Level.GeneralStats, free.ToString(CultureInfo.InvariantCulture));
        }
    }
}
