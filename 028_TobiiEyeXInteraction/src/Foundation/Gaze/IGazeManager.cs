using System;
using Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze;

namespace Tobii.EyeX.Interaction.Foundation.Gaze
{
    /// <summary>
    /// The lightly filtered gaze: its latest sample, a check of a sample's validity and age, and an
    /// event for every new sample.
    /// </summary>
    public interface IGazeManager
    {
        event EventHandler<FilteredCombinedAdvancedGazeData> LightlyFilteredData;

        FilteredCombinedAdvancedGazeData LastLightlyFiltered { get; }

        bool IsValid(FilteredCombinedAdvancedGazeData gazePointData);
    }
}
