/*
 * Walks every HardwareInformationKey on the background thread started by Start. Each detected
 * value is recorded under the key's lowercased name, e.g. NumCPUCores becomes "numcpucores".
 */
using System.Linq;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;


namespace Tobii.Statistics.Client.Recorders.System
{
    public class HardwareInfoRecorder : BackgroundRecorder
    {
        private readonly IHardwareInformation _hardwareInformation;

        public HardwareInfoRecorder(IHardwareInformation hardwareInformation, IStatistics statistics, ILogger logger)
            : base(statistics, logger, "common.machine")
        {
            _hardwareInformation = hardwareInformation;
        }

        protected override void RecordInBackground()
        {
            foreach (var key in HardwareInformationKey.GetValues(typeof(HardwareInformationKey)).Cast<HardwareInformationKey>())
            {
                // With the detectors in this program the value may be null, "ENOHWINFO" or an
                // "ERROR: " text; each is recorded as given.
                var value = _hardwareInformation.Detect(key);
                var name = key.ToString().ToLowerInvariant();
                Record(name, Level.GeneralStats, value);
            }
        }
    }
}
