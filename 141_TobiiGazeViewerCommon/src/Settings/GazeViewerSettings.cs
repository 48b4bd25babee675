namespace Tobii.GazeViewer.Common.Settings
{
    using System;
    using ZalreRia.SharedComponents.Logging;

    /// <summary>
    /// The settings of the gaze viewer and their defaults.
    /// </summary>
    public static class GazeViewerSettings
    {
        public static readonly Setting<LogLevel> LogLevel = new Setting<LogLevel>("LogLevel", ZalreRia.SharedComponents.Logging.LogLevel.Info);

        public static readonly Setting<bool> GatherStatistics = new Setting<bool>("GatherStatistics", false);

        public static readonly Setting<bool> StatisticsSettingWasShownOnStartup = new Setting<bool>("StatisticsSettingWasShownOnStartup", false);

        public static readonly Setting<bool> ShowTipScreenOnStartup = new Setting<bool>("ShowTipScreenOnStartup", true);

        /// <summary>
        /// The address the licence library activates licences at; empty for its own.
        /// </summary>
        public static readonly Setting<string> WebService = new Setting<string>("WebService", string.Empty);

        /// <summary>
        /// The drive whose free space is watched while recording.
        /// </summary>
        public static readonly Setting<string> DiskUsed = new Setting<string>("DiskUsed", Environment.GetEnvironmentVariable("SystemDrive") ?? "C:");

        public static readonly Setting<double> MaximumRecordingLengthInMinutes = new Setting<double>("MaximumRecordingLengthInMinutes", 5);

        /// <summary>
        /// Screenshots a second while recording.
        /// </summary>
        public static readonly Setting<int> ScreenVideoFramerate = new Setting<int>("ScreenVideoFramerate", 10);

        public static readonly Setting<string> VideoExportFolder = new Setting<string>("VideoExportFolder", Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));

        /// <summary>
        /// Seconds a gaze point or fixation stays in an animation.
        /// </summary>
        public static readonly Setting<int> SecondsUntilFade = new Setting<int>("SecondsUntilFade", 5);

        /// <summary>
        /// Heat-map brush radius, in pixels of the display.
        /// </summary>
        public static readonly Setting<int> HeatmapBrushSize = new Setting<int>("HeatmapBrushSize", 40);

        /// <summary>
        /// The intensity at a brush centre below which a heat map is not scaled up to full colour.
        /// </summary>
        public static readonly Setting<double> HeatmapMinimalIntensity = new Setting<double>("HeatmapMinimalIntensity", 0.002);

        public static readonly Setting<double> HeatmapLimitGreen = new Setting<double>("HeatmapLimitGreen", 40);

        public static readonly Setting<double> HeatmapLimitYellow = new Setting<double>("HeatmapLimitYellow", 120);

        public static readonly Setting<double> HeatmapLimitOrange = new Setting<double>("HeatmapLimitOrange", 190);

        public static readonly Setting<int> GazePlotFontSize = new Setting<int>("GazePlotFontSize", 20);

        public static readonly Setting<float> GazePlotMinimumFixationSizeAsFractionOfHeight = new Setting<float>("GazePlotMinimumFixationSizeAsFractionOfHeight", 0.02f);

        public static readonly Setting<float> GazePlotMaximumFixationSizeAsFractionOfHeight = new Setting<float>("GazePlotMaximumFixationSizeAsFractionOfHeight", 0.1f);

        public static readonly Setting<FixationFilter> FixationFilter = new Setting<FixationFilter>("FixationFilter", Settings.FixationFilter.BasicIvt);

        /// <summary>
        /// Degrees a second below which the I-VT filter takes gaze to be fixating.
        /// </summary>
        public static readonly Setting<int> BasicIvtFixationVelocityThreshold = new Setting<int>("BasicIvtFixationVelocityThreshold", 30);

        public static readonly Setting<double> LowPassFilterStrength = new Setting<double>("LowPassFilterStrength", 0.8);

        public static readonly Setting<double> LowPassFilterThreshold = new Setting<double>("LowPassFilterThreshold", 0.1);
    }
}
