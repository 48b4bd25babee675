/*
 * Plain value structs carrying behavior parameters, event payloads and geometry. Three model
 * structs bundle native-callable callback delegates with a DeleteModel release callback and an
 * IntPtr UserParam. Yes/no style fields are typed int rather than bool, and several fields hold
 * Framework enums.
 */
using System;

namespace Tobii.EyeX.Client
{
    public struct ActivatableParams
    {
        public int EnableTentativeFocus;
        public int EnableSmallItemDetection;
    }

    public struct ActivationFocusChangedEventParams
    {
        public int HasTentativeActivationFocus;
        public int HasActivationFocus;
    }

    /// <summary>
    /// Left and right eyes each get a Has field, a raw X/Y/Z triple and a normalized triple; the
    /// single Timestamp is shared by both eyes.
    /// </summary>
    public struct EyePositionDataEventParams
    {
        public double Timestamp;
        public int HasLeftEyePosition;
        public int HasRightEyePosition;
        public double LeftEyeX;
        public double LeftEyeY;
        public double LeftEyeZ;
        public double LeftEyeXNormalized;
        public double LeftEyeYNormalized;
        public double LeftEyeZNormalized;
        public double RightEyeX;
        public double RightEyeY;
        public double RightEyeZ;
        public double RightEyeXNormalized;
        public double RightEyeYNormalized;
        public double RightEyeZNormalized;
    }

    /// <summary>
    /// EventType is one of Begin, End or Data, and each payload also carries a Timestamp and an X,
    /// Y pair.
    /// </summary>
    public struct FixationDataEventParams
    {
        public Framework.FixationDataMode FixationDataMode;
        public Framework.FixationDataEventType EventType;
        public double Timestamp;
        public double X;
        public double Y;
    }

    public struct FixationDataParams
    {
        public Framework.FixationDataMode FixationDataMode;
    }

    public struct GazeAwareEventParams
    {
        public int HasGaze;
    }

    /// <summary>
    /// DelayTime sits beside GazeAwareMode, whose values are Normal and Delayed.
    /// </summary>
    public struct GazeAwareParams
    {
        public Framework.GazeAwareMode GazeAwareMode;
        public double DelayTime;
    }

    public struct GazePointDataEventParams
    {
        public Framework.GazePointDataMode GazePointDataMode;
        public double Timestamp;
        public double X;
        public double Y;
    }

    public struct GazePointDataParams
    {
        public Framework.GazePointDataMode GazePointDataMode;
    }

    /// <summary>
    /// Targets is a LogTarget flag set, for example Console|Custom = 5. Log and DeleteModel are
    /// Interop delegates that each also take an IntPtr userParam, the same type as the UserParam
    /// field.
    /// </summary>
    public struct LoggingModel
    {
        public Tobii.EyeX.Client.LogTarget Targets;
        public Tobii.EyeX.Client.Interop.LogCallback Log;
        public Tobii.EyeX.Client.Interop.ReleaseCallback DeleteModel;
        public IntPtr UserParam;
    }

    public struct PannableHandsFreeEventParams
    {
        public int HandsFreeEnabled;
    }

    public struct PannablePanEventParams
    {
        public double PanVelocityX;
        public double PanVelocityY;
    }

    /// <summary>
    /// PanDirectionsAvailable is a PanDirection flag set, so Left|Up gives 5 and All is 15; Profile
    /// picks a PanningProfile.
    /// </summary>
    public struct PannableParams
    {
        public int IsHandsFreeEnabled;
        public Framework.PanningProfile Profile;
        public double PeakVelocity;
        public Framework.PanDirection PanDirectionsAvailable;
    }

    public struct PannableStepEventParams
    {
        public double PanStepX;
        public double PanStepY;
        public double PanStepDuration;
    }

    /// <summary>
    /// X and Y with Width and Height; nothing in the struct keeps Width or Height non-negative.
    /// </summary>
    public struct Rect
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;
    }

    /// <summary>
    /// Mode holds a SchedulingMode value; ScheduleJob receives each job as a PerformJobFunction
    /// plus its parameter.
    /// </summary>
    public struct SchedulingModel
    {
        public SchedulingMode Mode;
        public Tobii.EyeX.Client.Interop.ScheduleJobCallback ScheduleJob;
        public Tobii.EyeX.Client.Interop.ReleaseCallback DeleteModel;
        public IntPtr UserParam;
    }

    public struct Size2
    {
        public double Width;
        public double Height;
    }

    /// <summary>
    /// The four thread callbacks mirror the IThreadingModel methods, with int thread ids for Join
    /// and Delete. DeleteModel and UserParam play the same part as in the other model structs.
    /// </summary>
    public struct ThreadingModel
    {
        public Tobii.EyeX.Client.Interop.CreateThreadCallback CreateThread;
        public Tobii.EyeX.Client.Interop.GetCurrentThreadIdCallback GetCurrentThreadId;
        public Tobii.EyeX.Client.Interop.JoinThreadCallback JoinThread;
        public Tobii.EyeX.Client.Interop.DeleteThreadCallback DeleteThread;
        public Tobii.EyeX.Client.Interop.ReleaseCallback DeleteModel;
        public IntPtr UserParam;
    }

    public struct Vec2
    {
        public double X;
        public double Y;
    }

    public struct VirtualWindowParams
    {
        public int NonOccluding;
        public int ZLinkedToWindow;
    }
}
