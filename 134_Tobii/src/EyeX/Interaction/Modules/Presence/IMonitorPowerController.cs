/*
 * Monitor and session power control; brightness is a byte for each monitor instance id, set with a
 * delay.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
	public interface IMonitorPowerController
	{
		void TurnOnMonitor();
		void LockWindows();
		void StartKeepAwake();
		void StopKeepAwake();
		byte GetCurrentBrightness(string monitorInstanceId);
		void SetBrightness(string monitorInstanceId, uint delay, byte targetBrightness);
	}
}
