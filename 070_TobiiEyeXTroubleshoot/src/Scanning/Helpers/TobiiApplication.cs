/*
 * Mutable record of an installed application: its identifier, display name, current version and
 * the command stored for uninstalling it.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers
{    
    public class TobiiApplication
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CurrentVersion { get; set; }
        public string UninstallString { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add dependencies without a null check unless the
        /// list is reassigned.
        /// </summary>
        public List<TobiiApplication> Dependencies { get; set; } = new List<TobiiApplication>();

        public TobiiApplication(string id, string name, string currentVersion, string uninstallString)
        {
            Id = id;
            Name = name;
            CurrentVersion = currentVersion;
            UninstallString = uninstallString;
        }
    }
}
