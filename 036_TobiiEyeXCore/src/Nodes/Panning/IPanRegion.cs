using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Foundation;

namespace Tobii.EyeX.Core.Nodes.Panning
{
    /// <summary>
    /// One area of a pannable interactor: gaze inside it drives the pan speed or step that Update
    /// computes from the previous state of the same region (looked up by Id).
    /// </summary>
    internal interface IPanRegion
    {
        string Id { get; }

        bool NeedsContinousGazeData { get; }

        bool IsInsideBounds(Vector2 vector);

        Rectangle GetRectBounds();

        PanRegionState Update(PanRegionState currentPanState, TimestampedVector2 gazePos, PanInputMode inputMode, double clockTimestamp);
    }
}
