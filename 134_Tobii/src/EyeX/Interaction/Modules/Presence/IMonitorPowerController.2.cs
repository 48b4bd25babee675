namespace Tobii.EyeX.Interaction.Modules.Presence
{
    /// <summary>
    /// Controls monitor power and brightness.
    /// </summary>
    public interface IMonitorPowerController
    {
        /// <summary>
        /// Turns on the monitor.
        /// </summary>
        void TurnOnMonitor();

        /// <summary>
        /// Locks the windows.
        /// </summary>
        void LockWindows();

        /// <summary>
        /// Keep awake display and CPU, until StopKeepAwake is called.
        /// </summary>
        void StartKeepAwake();

        /// <summary>
        /// Call this after StartKeepAwake to release execution state.
        /// </summary>
        void StopKeepAwake();

        /// <summary>
        /// Gets current brightness
        /// </summary>
        /// <param name="monitorInstanceId">
        /// The monitor instance Id.
        /// </param>
        /// <returns>
        /// The current brightness.
        /// </returns>
        byte GetCurrentBrightness(string monitorInstanceId);

        /// <summary>
        /// Sets a target brightness with the given delay.
        /// </summary>
        /// <param name="monitorInstanceId">
        /// The monitor instance Id.
        /// </param>
        /// <param name="delay">
        /// The delay.
        /// </param>
        /// <param name="targetBrightness">
        /// The target brightness.
        /// </param>
        void SetBrightness(string monitorInstanceId, uint delay, byte targetBrightness);
    }
}
