/*
 * Works out where the engine's settings and recorded-gaze files live under two directory layouts,
 * and copies files from one layout to the other. EngineFilePathsBase builds each directory as a
 * special folder plus "Tobii" and "Tobii Interaction". LegacyEngineFilePaths splits files between
 * the machine-wide and per-user application data folders. CurrentEngineFilePaths puts every file
 * except the default settings under the per-user folder, with an "engine." prefix. Migrate walks
 * eight path pairs in a fixed order, then rewrites text in the destination tracking-spaces file.
 * Each step catches its own exceptions, so one failure does not stop the rest, and a shared
 * Counters object collects the outcomes for one summary log line.
 */
using Environment = System.Environment;
using Path = System.IO.Path;

using System;
using System.IO;
using System.Reflection;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Engine
{
   public class EngineFilePathsBase
   {
      protected static readonly string RootDirectory = "Tobii";
      protected static readonly string SubDirectory = "Tobii Interaction";

      /// <summary>
      /// Returns the folder path with RootDirectory and SubDirectory appended; for example,
      /// ApplicationData becomes "&lt;roaming app data&gt;\Tobii\Tobii Interaction".
      /// </summary>
      protected static string GetSpecialDirectory(Environment.SpecialFolder folder)
      {
         return Path.Combine(Environment.GetFolderPath(folder), RootDirectory, SubDirectory);
      }

      /// <summary>
      /// A mutable tally passed by reference through every migration step, so all steps add to the
      /// same totals.
      /// </summary>
      private class Counters
      {
         public int migrated;
         public int deleted;
         public int failures;
         public int modified;
      }

      /// <summary>
      /// Copies files from the "from" layout to the "to" layout. DefaultSettingsFilePath is not
      /// part of the migration.
      /// </summary>
      public static void Migrate(IEngineFilePaths from, IEngineFilePaths to)
      {
         Counters counters = new Counters();

         TryMigrateFile(from.CommonSettingsFilePath, to.CommonSettingsFilePath, false, counters);
         // The user settings file and the interaction framework modules file are the only ones
         // whose source is deleted after migration.
         TryMigrateFile(from.UserSettingsFilePath, to.UserSettingsFilePath, true, counters);
         TryMigrateFile(from.DebugSettingsFilePath, to.DebugSettingsFilePath, false, counters);
         TryMigrateFile(from.DefaultInteractionFrameworkModulesFilePath, to.DefaultInteractionFrameworkModulesFilePath, false, counters);
         TryMigrateFile(from.InteractionFrameworkModulesFilePath, to.InteractionFrameworkModulesFilePath, true, counters);
         TryMigrateFile(from.TrackingSpacesFilePath, to.TrackingSpacesFilePath, false, counters);
         TryMigrateFile(from.RecordedGazeDataFile, to.RecordedGazeDataFile, false, counters);
         TryMigrateFile(from.RecordedGazeTimestampFile, to.RecordedGazeTimestampFile, false, counters);
         // Runs after the copies so that it edits the tracking-spaces file at its destination,
         // whether that file was just copied or was already there.
         TryMigrateFileContent(to.TrackingSpacesFilePath, "ttp", "prp", counters);

         counters.LogInfo($"Setting file migration results. Migrated files: {counters.migrated}, Deleted files: {counters.deleted}, Modified files: {counters.modified}, Failures: {counters.failures}");
      }

      /// <summary>
      /// An existing destination is never overwritten. When deleteSource is true, the source is
      /// deleted whether or not a copy happened. A missing source does nothing and counts nothing.
      /// </summary>
      private static void TryMigrateFile(string source, string destination, bool deleteSource, Counters counters)
      {
         try
         {
            if (File.Exists(source))
            {
               if (!File.Exists(destination))
               {
                  // The two-argument File.Copy throws if the destination appears between the check
                  // and the copy; the catch below then counts a failure.
                  File.Copy(source, destination);
                  ++counters.migrated;
               }

               if (deleteSource)
               {
                  File.Delete(source);
                  ++counters.deleted;
               }
            }
         }
         catch (Exception e)
         {
            // Any IO or permission exception is logged against the source path and increases the
            // failure count; migration then moves on to the next file.
            source.LogError($"Migration of settings file \"{source}\" failed.", e);
            ++counters.failures;
         }
      }

      /// <summary>
      /// Rewrites the whole file in place. It counts as modified whenever the file exists, even if
      /// no text was replaced. Exceptions here are logged but not added to the failure count.
      /// </summary>
      static void TryMigrateFileContent(string source, string contentMigrateFrom, string contentMigrateTo, Counters counter)
      {
         try
         {
          if (File.Exists(source))
          {
            string s = File.ReadAllText(source);
            // string.Replace is ordinal and case-sensitive and replaces every occurrence in the
            // file.
            s = s.Replace(contentMigrateFrom, contentMigrateTo);
            File.WriteAllText(source, s);
            ++counter.modified;
          }
         }
         catch (Exception e)
         {
            source.LogError($"The file {source} doesn't exist and the content wont be migrated.", e);
         }
      }
   }

   public class LegacyEngineFilePaths : EngineFilePathsBase, IEngineFilePaths
   {
      /// <summary>
      /// These field initializers run once per instance, while each property below recomputes its
      /// combined path on every call.
      /// </summary>
      private readonly string CommonSettingsDirectory = GetSpecialDirectory(Environment.SpecialFolder.CommonApplicationData);
      private readonly string UserSettingsDirectory = GetSpecialDirectory(Environment.SpecialFolder.ApplicationData);
      /// <summary>
      /// The directory that holds the running assembly's file, which is where the default settings
      /// file is read from.
      /// </summary>
      private readonly string AssemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

      public string DefaultSettingsFilePath { get { return Path.Combine(AssemblyDirectory, "defaultsettings.txt"); } }
      public string CommonSettingsFilePath { get { return Path.Combine(CommonSettingsDirectory, "settings.txt"); } }
      public string UserSettingsFilePath { get { return Path.Combine(UserSettingsDirectory, "settings.txt"); } }
      public string DebugSettingsFilePath { get { return Path.Combine(CommonSettingsDirectory, "debugSettings.txt"); } }
      public string DefaultInteractionFrameworkModulesFilePath { get { return Path.Combine(CommonSettingsDirectory, "defaultInteractionFrameworkModules.txt"); } }
      public string InteractionFrameworkModulesFilePath { get { return Path.Combine(UserSettingsDirectory, "interactionFrameworkModules.txt"); } }
      public string TrackingSpacesFilePath { get { return Path.Combine(CommonSettingsDirectory, "trackingSpaces.txt"); } }
      public string RecordedGazeDataFile { get { return Path.Combine(CommonSettingsDirectory, "recordedGazeData.txt"); } }
      public string RecordedGazeTimestampFile { get { return Path.Combine(CommonSettingsDirectory, "recordedTimestamps.txt"); } }
   }

   public class CurrentEngineFilePaths : EngineFilePathsBase, IEngineFilePaths
   {
      /// <summary>
      /// Unlike the legacy layout, this class has no common-data directory, so "common" files are
      /// per-user here too.
      /// </summary>
      private readonly string UserSettingsDirectory = GetSpecialDirectory(Environment.SpecialFolder.ApplicationData);
      private readonly string AssemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

      public string DefaultSettingsFilePath { get { return Path.Combine(AssemblyDirectory, "defaultSettings.txt"); } }
      public string CommonSettingsFilePath { get { return Path.Combine(UserSettingsDirectory, "engine.commonSettings.txt"); } }
      public string UserSettingsFilePath { get { return Path.Combine(UserSettingsDirectory, "engine.settings.txt"); } }
      public string DebugSettingsFilePath { get { return Path.Combine(UserSettingsDirectory, "engine.debugSettings.txt"); } }
      public string DefaultInteractionFrameworkModulesFilePath { get { return Path.Combine(UserSettingsDirectory, "engine.defaultInteractionFrameworkModules.txt"); } }
      public string InteractionFrameworkModulesFilePath { get { return Path.Combine(UserSettingsDirectory, "engine.interactionFrameworkModules.txt"); } }
      public string TrackingSpacesFilePath { get { return Path.Combine(UserSettingsDirectory, "engine.trackingSpaces.txt"); } }
      public string RecordedGazeDataFile { get { return Path.Combine(UserSettingsDirectory, "engine.recordedGazeData.txt"); } }
      public string RecordedGazeTimestampFile { get { return Path.Combine(UserSettingsDirectory, "engine.recordedTimestamps.txt"); } }
   }
}
