namespace Tobii.EyeX.Engine
{
   /// <summary>
   /// Where the engine's settings files are kept (one layout per implementation).
   /// </summary>
   public interface IEngineFilePaths
   {
      string DefaultSettingsFilePath { get; }
      string CommonSettingsFilePath { get; }
      string UserSettingsFilePath { get; }
      string DebugSettingsFilePath { get; }
      string DefaultInteractionFrameworkModulesFilePath { get; }
      string InteractionFrameworkModulesFilePath { get; }
      string TrackingSpacesFilePath { get; }
      string RecordedGazeDataFile { get; }
      string RecordedGazeTimestampFile { get; }
   }
}
