/*
 * Value structs for behavior settings and event data: a Params struct configures a behavior, and
 * an EventParams struct holds one event's values, most of them written or read by IBehavior's
 * setters and TryGet methods. Presence flags sit beside the values they qualify. Every field is a
 * double, an int or an enum, so each struct is blittable.
 */
using Tobii.Interaction.Client.Interop;

namespace Tobii.Interaction.Client
{
    public struct Rect
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;
    }

    /// <summary>
    /// Both eyes share one sample and one timestamp, but each side has its own presence flag, so
    /// one eye's values can be used while the other's are absent.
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

    public struct GazePointDataParams
    {
        public Framework.GazePointDataMode GazePointDataMode;
    }

    /// <summary>
    /// GazePointDataMode appears here as well as in the configuring struct, so each sample also
    /// carries a mode.
    /// </summary>
    public struct GazePointDataEventParams
    {
        public Framework.GazePointDataMode GazePointDataMode;
        public double Timestamp;

        public double X;
        public double Y;
    }

    public struct FixationDataParams
    {
        public Framework.FixationDataMode FixationDataMode;
    }

    /// <summary>
    /// EventType is one of Begin, End or Data, and X, Y and Timestamp go with that event.
    /// </summary>
    public struct FixationDataEventParams
    {
        public Framework.FixationDataMode FixationDataMode;
        public Framework.FixationDataEventType EventType;
        public double Timestamp;

        public double X;
        public double Y;
    }

    /// <summary>
    /// DelayTime sits beside the mode; this struct fixes neither its unit nor whether Normal mode
    /// reads it.
    /// </summary>
    public struct GazeAwareParams
    {
        public Framework.GazeAwareMode GazeAwareMode;
        public double DelayTime;
    }

    public struct GazeAwareEventParams
    {
        public int HasGaze;
    }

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
    /// PanDirectionsAvailable is a flags value: Left | Right = 3 names only the horizontal
    /// directions, while All = 15 sets all four bits.
    /// </summary>
    public struct PannableParams
    {
        public int IsHandsFreeEnabled;
        public Framework.PanningProfile Profile;
        public double PeakVelocity;
        public Framework.PanDirection PanDirectionsAvailable;
    }

    public struct PannablePanEventParams
    {
        public double PanVelocityX;
        public double PanVelocityY;
    }

    /// <summary>
    /// Unlike the pan event's velocities, a step carries a distance pair and the time it spans.
    /// </summary>
    public struct PannableStepEventParams
    {
        public double PanStepX;
        public double PanStepY;

        public double PanStepDuration;
    }

    public struct PannableHandsFreeEventParams
    {
        public int HandsFreeEnabled;
    }

    public struct VirtualWindowParams
    {
        public int NonOccluding;
        public int ZLinkedToWindow;
    }

    /// <summary>
    /// Position has one presence flag for all three axes, but each rotation axis has its own, so a
    /// pose can hold a position and only some rotation angles.
    /// </summary>
    public struct HeadPoseDataEventParams
    {
        public double Timestamp;

        public int HasPosition;
        public double HeadPositionX;
        public double HeadPositionY;
        public double HeadPositionZ;

        public int HasRotationX;
        public double HeadRotationX;

        public int HasRotationY;
        public double HeadRotationY;

        public int HasRotationZ;
        public double HeadRotationZ;
    }

    public struct LowFreqHeadPositionDataEventParams
    {
        public double Timestamp;

        public int HasHeadPosition;
        public double HeadPositionX;
        public double HeadPositionY;
        public double HeadPositionZ;
    }

    public struct LowFreqHeadRotationDataEventParams
    {
        public double Timestamp;

        public int HasHeadRotation;
        public double HeadRotationX;
        public double HeadRotationY;
        public double HeadRotationZ;
    }

    public struct Size2
    {
        public double Width;
        public double Height;
    }

    /// <summary>
    /// There is room for only two face positions; nothing here bounds FacesCount to two.
    /// </summary>
    public struct MultipleFacesDataEventParams
    {
        public double Timestamp;
        public int FacesCount;
        public double FaceOnePositionX;
        public double FaceOnePositionY;
        public double FaceOnePositionZ;
        public double FaceTwoPositionX;
        public double FaceTwoPositionY;
        public double FaceTwoPositionZ;
    }

    public struct Vec2
    {
        public double X;
        public double Y;
    }
}
