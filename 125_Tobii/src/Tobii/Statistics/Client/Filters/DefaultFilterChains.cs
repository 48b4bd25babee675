/*
 * Builds a blackbox chain: high-frequency IDs reach the base sink only within a data-rate budget
 * and time slice, while recent entries those limits held back are buffered and written out when a
 * trigger ID arrives.
 */
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Filters.External;

namespace Tobii.Statistics.Client.Filters
{
    public abstract class DefaultFilterChains
    {
        public static IStatistics LimitingBlackboxFilter(IStatistics baseStatistics,
            double blackboxTimeInSec,
            double mbPerHour,
            double secondsToRecord,
            double inSecondsTime,
            string[] highfrequencyIDs,
            string[] blackBoxTrigger)
        {
            var storeEventForTime = new StoreEventForTimeAndDumpOnCloseFilter(baseStatistics, blackboxTimeInSec);
            IStatistics removePairs = new RemovePairsFilter(storeEventForTime);
            IStatistics dirString = new DatarateLimitFilter(new DoubleFilter(removePairs, baseStatistics), mbPerHour);
            dirString = new TimesliceFilter(dirString, secondsToRecord, inSecondsTime);
            dirString = new CloseInhibitionFilter(dirString);
            // An entry that passes the limits reaches removePairs twice in a row, once through the
            // inner DoubleFilter and once here, so the pair cancels and only held-back entries
            // reach the buffer.
            dirString = new DoubleFilter(dirString, removePairs);
            dirString = new RemoveDirectDuplicatesFilter(dirString);
            dirString = new LeftRightFilter(new CloseInhibitionFilter(baseStatistics), dirString, highfrequencyIDs);
            dirString = new RemoveByIDFilter(dirString, blackBoxTrigger);
            var detectIDs = new DetectIDsFilter(dirString, blackBoxTrigger);
            // A trigger ID flushes the buffer to base, then RemoveByIDFilter keeps the trigger
            // itself from being recorded.
            detectIDs.DetectionEvent += (object sender, EntryDetectedEvent entry) => { storeEventForTime.Flush(); };
            return new PermissionCheckFilter(detectIDs);
        }
    }
}
