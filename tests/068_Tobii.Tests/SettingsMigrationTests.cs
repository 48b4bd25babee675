using System;
using System.IO;
using Xunit;

namespace Tobii.EyeX.Engine.Tests
{
    /// <summary>
    /// The settings files of the legacy layout moved to the current one at start (EngineFilePathsBase.Migrate).
    /// </summary>
    public class SettingsMigrationTests : IDisposable
    {
        private class Paths : IEngineFilePaths
        {
            private readonly string _folder;
            public Paths(string folder) { _folder = folder; }
            public string DefaultSettingsFilePath => Path.Combine(_folder, "defaultSettings.txt");
            public string CommonSettingsFilePath => Path.Combine(_folder, "commonSettings.txt");
            public string UserSettingsFilePath => Path.Combine(_folder, "settings.txt");
            public string DebugSettingsFilePath { get; set; }
            public string DefaultInteractionFrameworkModulesFilePath => Path.Combine(_folder, "defaultModules.txt");
            public string InteractionFrameworkModulesFilePath => Path.Combine(_folder, "modules.txt");
            public string TrackingSpacesFilePath => Path.Combine(_folder, "trackingSpaces.txt");
            public string RecordedGazeDataFile => Path.Combine(_folder, "recordedGazeData.txt");
            public string RecordedGazeTimestampFile => Path.Combine(_folder, "recordedTimestamps.txt");
        }

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "068-migration-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void Legacy_files_are_copied_once_user_files_moved_and_tracking_spaces_renamed()
        {
            var legacy = new Paths(Path.Combine(_folder, "legacy")) { DebugSettingsFilePath = Path.Combine(_folder, "legacy", "debugSettings.txt") };
            // The debug file's new folder is missing: its copy fails, and the files after it still move.
            var current = new Paths(Path.Combine(_folder, "current")) { DebugSettingsFilePath = Path.Combine(_folder, "missing", "debugSettings.txt") };
            Directory.CreateDirectory(Path.Combine(_folder, "legacy"));
            Directory.CreateDirectory(Path.Combine(_folder, "current"));
            File.WriteAllText(legacy.CommonSettingsFilePath, "legacy common");
            File.WriteAllText(current.CommonSettingsFilePath, "current common");
            File.WriteAllText(legacy.UserSettingsFilePath, "legacy user");
            File.WriteAllText(legacy.DebugSettingsFilePath, "legacy debug");
            File.WriteAllText(legacy.TrackingSpacesFilePath, "{\"type\":\"ttp\"}");

            EngineFilePathsBase.Migrate(legacy, current);

            // Settings already in the new place win; shared files stay behind, user files are moved.
            Assert.Equal("current common", File.ReadAllText(current.CommonSettingsFilePath));
            Assert.True(File.Exists(legacy.CommonSettingsFilePath));
            Assert.Equal("legacy user", File.ReadAllText(current.UserSettingsFilePath));
            Assert.False(File.Exists(legacy.UserSettingsFilePath));
            Assert.False(File.Exists(current.DebugSettingsFilePath));
            Assert.Equal("{\"type\":\"prp\"}", File.ReadAllText(current.TrackingSpacesFilePath));
            Assert.Equal("{\"type\":\"ttp\"}", File.ReadAllText(legacy.TrackingSpacesFilePath));
        }
    }
}
