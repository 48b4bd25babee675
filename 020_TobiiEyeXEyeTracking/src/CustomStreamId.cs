/*
 * Ids of the custom binary streams that ICustomStreamHelper starts and stops.
 */
namespace Tobii.EyeX.EyeTracking
{
    internal enum CustomStreamId : uint
    {
        Legacy = 0,
        FoveatedRenderingGazePoint = 1,
        AlgoDebug = 2,
        HwCalibration = 3,
        FaceIdStatus = 5
    }
}
