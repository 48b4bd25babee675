/*
 * Filter that is handed its gaze data source through a write-only property.
 */
namespace Tobii.QuavaRia.Common.Filters
{
    public interface IGazeDataFilter
    {
        IGazeDataProvider GazeDataProvider { set; }
    }
}
