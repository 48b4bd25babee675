/*
 * Contract for sending custom commands to the tracker given to SetEyeTracker. The face-id commands
 * return an int, and the others return nothing.
 */
namespace Tobii.EyeX.EyeTracking
{
    using Tobii.StreamEngine;
    using Tobii.StreamEngine.Net;

    internal interface ICustomCommandHelper
    {
        void SetEyeTracker(IEyeTracker eyeTracker);
        void Legacy();
        void GetGazeHidEnabled();
        void DiagnosticsDumpImages();
        void DiagnosticsGetData();
        void GetConfigurationKey();
        void HwCalibrationStreamSetup();
        int FaceIdEnrollStart();
        int FaceIdEnrollNew();
        int FaceIdEnrollImprove();
        int FaceIdEnrollStop();
        int FaceIdEnrollClear();
        int FaceIdSetCurrentUserParameters(string user);
    }
}
