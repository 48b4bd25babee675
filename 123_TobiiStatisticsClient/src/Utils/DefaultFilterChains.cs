/*
 * Builds one filter graph over baseStatistics and returns its head, a PermissionCheckFilter. Each
 * filter is created from the filter it passes entries to, so the graph is assembled from the tail
 * toward the head. Entries travel from the head toward baseStatistics along several branches, one
 * of which ends in the blackbox buffer.
 */
using Tobii.Statistics.Client.Filter.External;

namespace Tobii.Statistics.Client.Utils
{
    using JetBrains.Annotations;
    using Common;
    using Tobii.Statistics.Client.Utils.Timing;

    public class DefaultFilterChains
    {
        public static IStatistics LimitingBlackboxFilter(IStatistics baseStatistics, 
            double blackboxTimeInSec, double mbPerHour, double secondsToRecord, double inSecondsTime,
            string[] highfrequencyIDs, string[] blackBoxTrigger)
        {
            // Blackbox buffer over the last blackboxTimeInSec seconds; it writes to baseStatistics
            // only on Flush or on disposal.
            var storeFilter = new StoreEventForTimeAndDumpOnCloseFilter(baseStatistics, blackboxTimeInSec);
            IStatistics currentFilter = new RemovePairsFilter(storeFilter);
            // currentFilter is reused as a target here and again at the sub10hz branch, so both
            // branches feed the same blackbox buffer.
            var streamNonDebugFilter = new DoubleFilter(currentFilter, baseStatistics);
            IStatistics slicedStatistics = new DatarateLimitFilter(streamNonDebugFilter, mbPerHour);
            slicedStatistics = new TimesliceFilter(slicedStatistics, secondsToRecord, inSecondsTime);

            var non10hzFilter = new CloseInhibitionFilter(slicedStatistics);
            IStatistics sub10hz = new DoubleFilter(non10hzFilter, currentFilter);

            sub10hz = new RemoveDirectDuplicatesFilter(sub10hz);

            var leftRightFilter = new CloseInhibitionFilter(baseStatistics);
            IStatistics lrFilter = new LeftRightFilter(leftRightFilter, sub10hz, highfrequencyIDs);

            IStatistics removeIDFilter = new RemoveByIDFilter(lrFilter, blackBoxTrigger);
            var idTrigger = new DetectIDsFilter(removeIDFilter, blackBoxTrigger);

            // The handler captures storeFilter itself, so detecting any blackBoxTrigger ID flushes
            // the buffer created at the start of this chain straight to baseStatistics.
            idTrigger.DetectionEvent += (sender, entry) => { storeFilter.Flush(); };

            var endChain = new PermissionCheckFilter(idTrigger);
            return endChain;
        }
    }
}
