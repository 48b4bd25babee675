using System;
using System.IO;

namespace Briteza.Overlays.Core.Utils
{
    public static class Paths
    {
        /// <summary>
        /// Folder holding the user's overlay files: Documents\Overlays.
        /// </summary>
        public static string OverlaysFolderPath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Overlays");
    }
}
