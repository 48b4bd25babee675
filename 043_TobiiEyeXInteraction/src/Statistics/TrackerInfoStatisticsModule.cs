/*
 * Reports the tracker's platform and sub-platform types as statistics and passes its serial number
 * to the recorder as the tracker id, both at startup and whenever an engine observer reports a
 * change. OnStartup subscribes to the three observers before reading their current values, and
 * dispose removes the subscriptions. All recording goes through one lock, so startup and the
 * change handlers never record at the same time.
 */
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Statistics;

public class TrackerInfoStatisticsModule : StatisticsModuleBase
{
    private readonly IEyetrackerSerialNumberStateObserver _eyetrackerSerialNumberStateObserver;
    private readonly IEyetrackerSubPlatformStateObserver _eyetrackerSubPlatformStateObserver;
    private readonly IEyetrackerPlatformStateObserver _eyetrackerPlatformStateObserver;

    /// <summary>
    /// Shared by RecordValue and RecordTrackerId so that only one of them runs at a time.
    /// </summary>
    private object _lock = new object();

    public TrackerInfoStatisticsModule(
                                        IEyetrackerSerialNumberStateObserver eyetrackerSerialNumberStateObserver,
                                        IEyetrackerSubPlatformStateObserver eyetrackerSubPlatformStateObserver,
                                        IEyetrackerPlatformStateObserver eyetrackerPlatformStateObserver)
    {
        _eyetrackerSerialNumberStateObserver = eyetrackerSerialNumberStateObserver;
        _eyetrackerSubPlatformStateObserver = eyetrackerSubPlatformStateObserver;
        _eyetrackerPlatformStateObserver = eyetrackerPlatformStateObserver;
    }

    public override void OnStartup()
    {
        // Subscribing before reading the current values means a change arriving in between is
        // either handled by the event or already visible in CurrentValue.
        _eyetrackerSerialNumberStateObserver.Changed += _eyetrackerSerialNumberStateObserver_Changed;
        _eyetrackerSubPlatformStateObserver.Changed += _eyetrackerSubPlatformStateObserver_Changed;
        _eyetrackerPlatformStateObserver.Changed += _eyetrackerPlatformStateObserver_Changed;

        RecordValue("tracker.subplatformtype", _eyetrackerSubPlatformStateObserver.CurrentValue);
        RecordValue("tracker.platformtype", _eyetrackerPlatformStateObserver.CurrentValue);
        RecordTrackerId(_eyetrackerSerialNumberStateObserver.CurrentValue);
    }

    protected override void DisposeManagedResources()
    {
        _eyetrackerSerialNumberStateObserver.Changed -= _eyetrackerSerialNumberStateObserver_Changed;
        _eyetrackerSubPlatformStateObserver.Changed -= _eyetrackerSubPlatformStateObserver_Changed;
        _eyetrackerPlatformStateObserver.Changed -= _eyetrackerPlatformStateObserver_Changed;

        base.DisposeManagedResources();
    }

    private void _eyetrackerPlatformStateObserver_Changed(object sender, EngineStateValue<string> e)
    {
        RecordValue("tracker.platformtype", e);
    }

    private void _eyetrackerSubPlatformStateObserver_Changed(object sender, EngineStateValue<string> e)
    {
        RecordValue("tracker.subplatformtype", e);
    }

    private void _eyetrackerSerialNumberStateObserver_Changed(object sender, EngineStateValue<string> e)
    {
        RecordTrackerId(e);
    }

    private void RecordValue(string key, EngineStateValue<string> e)
    {
        lock (_lock)
        {
            // Null or empty values are dropped, so no record is made with a blank value.
            var value = e.GetValueOrDefault();

            if (string.IsNullOrEmpty(value))
                return;

            Record(key, value);
        }
    }
    
    private void RecordTrackerId(EngineStateValue<string> e)
    {
        lock (_lock)
        {
            var value = e.GetValueOrDefault();

            if (string.IsNullOrEmpty(value))
                return;
            
            // The serial number is not recorded under a key; it sets the recorder's tracker id,
            // and it is ignored if Init has not supplied a recorder.
            StatisticsRecorder?.SetTrackerId(value);
        }
    }
}
