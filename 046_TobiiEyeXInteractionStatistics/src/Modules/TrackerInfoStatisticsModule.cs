/*
 * Reports the tracker's platform and sub-platform types as statistics, and hands its serial number
 * to the recorder as the tracker id. OnStartup subscribes to three state observers and then
 * records their current values; later changes arrive through the Changed handlers, and disposal
 * removes them. A shared lock keeps the startup reads and event-driven recordings from
 * interleaving. Empty or missing values are ignored rather than recorded.
 */
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;

namespace Tobii.EyeX.Interaction.Statistics.Modules
{
    public class TrackerInfoStatisticsModule : StatisticsModuleBase
    {
        private readonly IEyetrackerSerialNumberStateObserver _eyetrackerSerialNumberStateObserver;
        private readonly IEyetrackerSubPlatformStateObserver _eyetrackerSubPlatformStateObserver;
        private readonly IEyetrackerPlatformStateObserver _eyetrackerPlatformStateObserver;
        /// <summary>
        /// Serializes RecordValue and RecordTrackerId, which run both from OnStartup and from
        /// observer events.
        /// </summary>
        private readonly object _lock = new object();

        public TrackerInfoStatisticsModule(IEyetrackerSerialNumberStateObserver eyetrackerSerialNumberStateObserver,
            IEyetrackerSubPlatformStateObserver eyetrackerSubPlatformStateObserver,
            IEyetrackerPlatformStateObserver eyetrackerPlatformStateObserver)
        {
            _eyetrackerSerialNumberStateObserver = eyetrackerSerialNumberStateObserver;
            _eyetrackerSubPlatformStateObserver = eyetrackerSubPlatformStateObserver;
            _eyetrackerPlatformStateObserver = eyetrackerPlatformStateObserver;
        }

        public override void OnStartup()
        {
            // Subscribing before reading the current values means a change between the two steps
            // is not lost, though it may be recorded twice.
            _eyetrackerSerialNumberStateObserver.Changed += _eyetrackerSerialNumberStateObserver_Changed;
            _eyetrackerSubPlatformStateObserver.Changed += _eyetrackerSubPlatformStateObserver_Changed;
            _eyetrackerPlatformStateObserver.Changed += _eyetrackerPlatformStateObserver_Changed;

            RecordValue(StatisticsKeys.TrackerSubPlatformType, _eyetrackerSubPlatformStateObserver.CurrentValue);
            RecordValue(StatisticsKeys.TrackerPlatformType, _eyetrackerPlatformStateObserver.CurrentValue);
            // The serial number is not recorded under a key; it becomes the recorder's tracker id.
            RecordTrackerId(_eyetrackerSerialNumberStateObserver.CurrentValue);
        }

        protected override void DisposeManagedResources()
        {
            _eyetrackerSerialNumberStateObserver.Changed -= _eyetrackerSerialNumberStateObserver_Changed;
            _eyetrackerSubPlatformStateObserver.Changed -= _eyetrackerSubPlatformStateObserver_Changed;
            _eyetrackerPlatformStateObserver.Changed -= _eyetrackerPlatformStateObserver_Changed;
            base.DisposeManagedResources();
        }

        private void _eyetrackerPlatformStateObserver_Changed(object sender, Tobii.Interaction.EngineStateValue<string> e)
        {
            RecordValue(StatisticsKeys.TrackerPlatformType, e);
        }

        private void _eyetrackerSubPlatformStateObserver_Changed(object sender, Tobii.Interaction.EngineStateValue<string> e)
        {
            RecordValue(StatisticsKeys.TrackerSubPlatformType, e);
        }

        private void _eyetrackerSerialNumberStateObserver_Changed(object sender, Tobii.Interaction.EngineStateValue<string> e)
        {
            RecordTrackerId(e);
        }

        private void RecordValue(string key, Tobii.Interaction.EngineStateValue<string> e)
        {
            lock (_lock)
            {
                var value = e.GetValueOrDefault();
                // Null or empty values are dropped, so no blank record reaches the recorder.
                if (string.IsNullOrEmpty(value))
                    return;
                Record(key, value);
            }
        }

        private void RecordTrackerId(Tobii.Interaction.EngineStateValue<string> e)
        {
            lock (_lock)
            {
                var trackerId = e.GetValueOrDefault();
                if (string.IsNullOrEmpty(trackerId))
                    return;

                // If Init was never called, StatisticsRecorder is null and the id is skipped.
                StatisticsRecorder?.SetTrackerId(trackerId);
            }
        }
    }
}
