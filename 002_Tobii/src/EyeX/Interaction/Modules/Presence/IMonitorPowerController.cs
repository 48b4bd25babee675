/*
 * Turns the monitor on, locks Windows, and starts or stops keeping awake.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public interface IMonitorPowerController
    {
        void TurnOnMonitor();
        void LockWindows();
        void StartKeepAwake();
        void StopKeepAwake();
    }
}
