/*
 * Picks the fixation filter named by the FixationFilter setting, reading the setting on each call,
 * so every call builds a new filter. Any other setting value gives null, which callers must
 * handle.
 */
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.Settings;
using Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt;
using Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.SimpleFilters;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters
{
    public static class FixationFilterProvider
    {
        public static IFixationFilter GetFixationFilter(IDisplayPlaneProvider displayPlaneProvider)
        {
            switch (SettingsStore.Instance.GetValueOrDefault(GazeViewerSettings.FixationFilter))
            {
                case FixationFilter.Simple:
                    return new SimpleFilter();
                case FixationFilter.BasicIvt:
                    // Only the BasicIvt filter needs the display plane provider.
                    return new BasicIvtFilter(displayPlaneProvider);
                default:
                    return null;
            }
        }
    }
}
