/*
 * Records every hardware information key under common.machine on a background thread, using the
 * key's lower-cased enum name.
 */
using System;
using System.Linq;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Recorders.System
{
    public class HardwareInfoRecorder : BackgroundRecorder
    {
        private readonly IHardwareInformation _hardwareInformation;

        public HardwareInfoRecorder(IHardwareInformation hardwareInformation, IStatistics statistics, ILogger logger) : base(statistics, logger, "common.machine")
        {
            _hardwareInformation = hardwareInformation;
        }

        protected override void RecordInBackground()
        {
            // Adding a member to HardwareInformationKey adds a record automatically; for example,
            // OsArch is recorded as osarch.
            foreach (var key in Enum.GetValues(typeof(HardwareInformationKey)).Cast<HardwareInformationKey>())
            {
                // The shown implementations may return null, an error string or a marker string,
                // and each is recorded as it comes.
                var info = _hardwareInformation.Detect(key);
                var keyName = key.ToString().ToLowerInvariant();
                Record(keyName, Level.GENERAL, info);
            }
        }
    }
}
