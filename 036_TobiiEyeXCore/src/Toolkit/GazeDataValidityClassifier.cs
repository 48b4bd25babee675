namespace Tobii.EyeX.EyeTracking.Toolkit
{
    /// <summary>
    /// Tells whether a gaze sample can be used for a gaze point: some configured eye gives gaze.
    /// </summary>
    internal static class GazeDataValidityClassifier
    {
        public static bool IsValid(EyeInfoData eyeInfoData)
        {
            return eyeInfoData != null && eyeInfoData.IsValid();
        }
    }
}
