/*
 * Describes a client that reports raw gaze coordinates, server shutdown and user name changes
 * through events. It also exposes the current user, the interaction mode, which eyes are tracked
 * and a calibration display plane. TryInitializeTecClient reports through its bool result whether
 * setup succeeded. CloseTecClient ends the client. The file also declares a five-value validity
 * scale and the on, off or paused interaction mode.
 */
using System;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;

namespace Tobii.GazeViewer.TecSuiteInteraction
{
    public interface ITecSuiteClient: IEyeTrackerIdentificationProvider
    {
        event EventHandler<RawGazeCoordinateEventArgs> RawGazeData;

        event EventHandler<EventArgs> TecSuiteServerClosing;

        event EventHandler<EventArgs> CurrentUserNameChanged;
        
        string CurrentUserName { get; }

        EyeControlInteractionMode EyeControlInteractionMode { get; }

        bool IsTrackingLeftEye { get; }

        bool IsTrackingRightEye { get; }

        IDisplayPlaneProvider CalibrationPlaneProvider { get; }

        bool TryInitializeTecClient();
        
        void CloseTecClient();
    }

    public enum EyeValidity
    {
        Validity0,
        Validity1,
        Validity2,
        Validity3,
        Validity4
    }

    public enum EyeControlInteractionMode
    {
        On,
        Off,
        Paused
    }
}
