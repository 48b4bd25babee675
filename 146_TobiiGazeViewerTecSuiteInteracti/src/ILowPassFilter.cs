/*
 * Maps each input point to a filtered output point, one call per point.
 */
using System.Windows;

namespace Tobii.GazeViewer.TecSuiteInteraction
{
    public interface ILowPassFilter
    {
        Point Filter(Point input);
    }
}
