/*
 * Holds fixed dot-separated key strings for statistics events, declared as compile-time constants
 * so every caller uses the same spelling of each key.
 */
namespace Tobii.EyeX.Common.Statistics
{
    public static class EngineStatisticsKeys
    {
        /// <summary>
        /// These engine-level keys cover eye tracking being switched on or off, the two eye data
        /// streams, and application startup and completed shutdown.
        /// </summary>
        public const string EyetrackingEnabled = "eyetracking.enabled";
        public const string EyetrackingDisabled = "eyetracking.disabled";
        public const string EyeDataGazePoints = "eyedata.gazepoints";
        public const string EyeDataEyePositions = "eyedata.eyepositions";
        public const string AppStartup = "app.startup";
        public const string AppShutdownDone = "app.shutdown.done";

        /// <summary>
        /// Keys under the usages prefix cover client connections and closures, websocket allow or
        /// reject outcomes, server host state, and the start and end of configuration.
        /// </summary>
        public const string UsagesClientConnected = "usages.client.connected";
        public const string UsagesClientClosed = "usages.client.closed";
        public const string UsagesClientWebsocketReject = "usages.client.websocket.reject";
        public const string UsagesClientWebsocketAllow = "usages.client.websocket.allow";
        public const string UsagesServerHostState = "usages.server.hoststate";
        public const string UsagesConfigBegin = "usages.config.begin";
        public const string UsagesConfigDone = "usages.config.done";

        public const string SetCalibrationFailure = "eyetrackingengine.setcalibration.failure";
        public const string BlackBarsActive = "eyetrackingengine.displayarea.blackbarsactive";
    }
}
