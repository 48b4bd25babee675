using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.EyeTracking.Toolkit
{
    public static class GazePointCalculator
    {
        /// <summary>
        /// Calculates combined gaze point from the given eye info data. If a single eye is specified as the "focus eye", the gaze point
        /// of that eye will be used. Otherwise, the X and Y coordinates of the gaze points associated with each eye is averaged.
        /// </summary>
        /// <param name="data">eye info data</param>
        /// <returns>the combined gaze point of the eyes</returns>
        public static Vector2 ToCombinedGazePoint(this EyeInfoData data)
        {
            // ConfiguredEyesWithGaze decides which eye data is read, so a stale gaze value on an
            // eye left out of the configuration is never used.
            switch (data.ConfiguredEyesWithGaze)
            {
                case EyeConfiguration.Both:
                    // Plain midpoint of the two eyes, in millimetres from screen centre; for
                    // example left X 10 and right X 14 give 12.
                    return new Vector2((data.Left.GazePointFromScreenCenterMM.X + data.Right.GazePointFromScreenCenterMM.X) / 2,
                                       (data.Left.GazePointFromScreenCenterMM.Y + data.Right.GazePointFromScreenCenterMM.Y) / 2);
                case EyeConfiguration.Left:
                    return new Vector2(data.Left.GazePointFromScreenCenterMM.X, data.Left.GazePointFromScreenCenterMM.Y);
                case EyeConfiguration.Right:
                    return new Vector2(data.Right.GazePointFromScreenCenterMM.X, data.Right.GazePointFromScreenCenterMM.Y);
                default:
                    // Any other configuration yields a NaN point rather than throwing, so callers
                    // must check for NaN before using the result.
                    return new Vector2(double.NaN);
            }
        }
    }
}
