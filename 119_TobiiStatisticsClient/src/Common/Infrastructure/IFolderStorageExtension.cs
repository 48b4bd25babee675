/*
 * Lays out statistics storage as an "apps" folder holding one folder per application. Each
 * application folder holds session files named "s." plus a GUID, and a counter file. Session paths
 * are built from the app and GUID, and sessions are listed by that prefix. The newest session
 * across all apps is found by scanning every app folder and sorting by creation time. The counter
 * file holds the next session number as text, and reading or incrementing it returns -1 when
 * parsing or file access fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    /// One session file collected by LatestSession, holding the app folder it came from and the
    /// GUID parsed from its name.
    /// </summary>
    public class LatestSession
    {
        public string App;
        public IFile File;
        public Guid Guid;
    }

    public static class IFolderStorageExtensions
    {
        const string SessionPrefix = "s.";
        const string CounterFile = "counter";
        const string AppSubfolder = "apps";

        public static IFolderStorage GetAppFolder(this IFolderStorage storage)
        {
            return storage.Folder(AppSubfolder);
        }

        public static IEnumerable<IFile> ListApplicationFiles(this IFolderStorage storage, string app)
        {
            return storage.GetAppFolder().Folder(app).Files;
        }

        public static IEnumerable<string> ListApplications(this IFolderStorage storage)
        {
            return storage.GetAppFolder().SubFolders.Select(folderStorage => folderStorage.Name);
        }

        /// <summary>
        ///     File does not necessarily exist.
        /// </summary>
        public static IFile ComputeSessionPath(this IFolderStorage storage, string app, Guid guid)
        {
            // For app "X" and GUID g, this gives apps/X/s.<g>, with g in Guid's default hyphenated
            // text form.
            return storage.GetAppFolder().Folder(app).File(SessionPrefix + guid);
        }

        public static IEnumerable<IFile> ListApplicationSessions(this IFolderStorage storage, string app)
        {
            var files = storage.ListApplicationFiles(app);
            // A null file collection passes through as null instead of throwing.
            return files == null ? null : files.Where(s => s.Name.StartsWith(SessionPrefix));
        }

        public static int SessionCountForApp(this IFolderStorage storage, string app)
        {
            var counter = storage.GetAppFolder().Folder(app).File(CounterFile);
            // A missing counter means no session has been counted yet, so the count is 0, while
            // unparsable content falls to -1 below.
            if (!counter.Exists) return 0;

            try
            {
                return int.Parse(counter.ReadLine());
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public static int GetAndIncreaseSessionCountForApp(this IFolderStorage storage, string app)
        {
            var counter = storage.GetAppFolder().Folder(app).File(CounterFile);
            try
            {
                // The file stores the next number. When it is absent, "1" is written and 0
                // returned, matching a zero count on first run. When it holds "3", "4" is written
                // and 3 returned.
                if (!counter.Exists)
                {
                    counter.WriteString("1");
                    return 0;
                }

                var value = int.Parse(counter.ReadLine()) + 1;
                counter.WriteString(value + "");
                return value - 1;
            }
            catch (Exception)
            {
                // Any read, parse or write failure returns -1 instead of throwing.
                return -1;
            }
        }

        static Guid ComputeGuidFromFileName(string name)
        {
            // A name without the prefix gives Guid.Empty, and a prefixed name whose remainder is
            // not a GUID makes Guid.Parse throw.
            if (!name.StartsWith(SessionPrefix)) return Guid.Empty;
            return Guid.Parse(name.Substring(SessionPrefix.Length));
        }

        public static LatestSession LatestSession(this IFolderStorage storage)
        {
            // Find sorted list of sessions by creation time
            // This is HORRIBLY inefficient, but naively, the only way to search through all files.
            var apps = storage.ListApplications();
            var allsessions = new List<LatestSession>();
            foreach (var app in apps)
            {
                // Only files that passed the "s." prefix filter reach here, so every GUID is
                // parsed from the name rather than set to Empty.
                allsessions.AddRange(storage.ListApplicationSessions(app).Select(file => new LatestSession
                {
                    App = app,
                    File = file,
                    Guid = ComputeGuidFromFileName(file.Name)
                }));
            }
            // Returns null when no application folder holds any session file.
            if (allsessions.Count == 0) return null;

            // Sorts newest first by creation time; files with identical creation times compare
            // equal and their order is unspecified.
            allsessions.Sort((a, b) => b.File.CreationTimeUtc.CompareTo(a.File.CreationTimeUtc));
            return allsessions[0];
        }

        /// <summary>
        /// Delete the cache of an application
        /// </summary>
        /// <param name="storage">parent folder</param>
        /// <param name="app">"Application' name</param>
        public static void DeleteApplicationCache(this IFolderStorage storage, string app)
        {
            var files = storage.ListApplicationFiles(app);
            if (files == null) return;
            foreach (var file in files)
            {
                // Deletes every file in the app folder, the counter file included, while
                // subfolders are not visited.
                file.Delete();
            }
        }
    }
}
