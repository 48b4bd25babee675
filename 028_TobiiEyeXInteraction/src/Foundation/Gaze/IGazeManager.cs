using System;
using Tobii.Tech.NETCommon.Mathematics;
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

        /// <summary>
        /// True while the latest sample is invalid or too old to act on.
        /// </summary>
        bool IsOld { get; }

        /// <summary>
        /// The latest lightly filtered gaze point in screen pixels, on the tracked screen.
        /// </summary>
        Vector2 GetSuggestedFixationPoint();
    }
}
