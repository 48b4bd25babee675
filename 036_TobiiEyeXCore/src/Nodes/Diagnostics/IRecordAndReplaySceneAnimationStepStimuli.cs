/*
 * Replayed stimulus with a begin and end time, a visibility flag and a 2D position, advanced by
 * ForwardTime.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core.Nodes.Diagnostics
{
    internal interface IRecordAndReplaySceneAnimationStepStimuli
    {
        double BeginTime { get; }
        double EndTime { get; }
        bool IsVisible { get; }
        Vector2 Position { get; }

        void ForwardTime(double time);
    }
}
