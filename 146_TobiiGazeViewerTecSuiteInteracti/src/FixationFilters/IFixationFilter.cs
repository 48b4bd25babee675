/*
 * Contract for turning a sequence of gaze samples into a collection of detected fixations.
 */
using System.Collections.Generic;
using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters
{
    public interface IFixationFilter
    {
        ICollection<Fixation> GetFixationList(IEnumerable<GazeData> gazeData);
    }
}
