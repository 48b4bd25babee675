/*
 * Holds the window title strings for the app's own tool and overlay windows in one place, so every
 * user of a title refers to identical text.
 */
namespace Tobii.EyeX.Interaction.Core
{
    public static class EyeWinWindowTitles
    {
        /// <summary>
        /// These are const, so other assemblies copy the values at build time, and changing a title
        /// requires rebuilding every assembly that uses it.
        /// </summary>
        public const string SnapshotRecorder = "Tobii Snapshot Recorder";
        public const string GxStatus = "Tobii Eye Tracking Status";
        public const string AppSwitcher = "Tobii App Switcher";
        public const string AppSwitcherIcons = "Tobii App Switcher Icons";
        public const string Highlight = "Tobii Highlighter";
        public const string ScrollVisualizer = "Tobii Scroll Visualizer";
        public const string InteractorsVisualizer = "Tobii Interactors Visualizer";
        public const string WebBrowserSelectOptions = "Tobii Web Browser Select Options";
        public const string QuickMenu = "Tobii Quick Menu";
        public const string FakePointerVisualizer = "Tobii Fake Pointer Visualizer";
        public const string ZoomClick = "Tobii Zoom Click Window";
        public const string ZoomClickDiagnostics = "Tobii Zoom Click Diagnostics";
        public const string PointerCorona = "Tobii Pointer Corona";
    }
}
