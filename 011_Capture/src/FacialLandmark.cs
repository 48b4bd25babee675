/*
 * Wraps one tracked landmark point. It is valid only when its quality is above zero, and its
 * position is mirrored on X into Unity space. A null point yields an invalid landmark at the
 * origin.
 */
using Tobii.AvatarCommunication.FaceData;
using UnityEngine;

/// <summary>
/// Represents a landmark from the Input-Stream.
/// </summary>
internal class FacialLandmark
{
    public bool IsValid { get; private set; }
    public Vector3 PositionInFaceSpace { get; private set; }

    public FacialLandmark(FacialLandmarkPoint point)
    {
        if(point == null)
        {
            IsValid = false;
            PositionInFaceSpace = new Vector3();
            return;
        }

        IsValid = point.Quality > 0;
        PositionInFaceSpace = CoordinateTransformations.FromTobiiSpaceLandmarkPos(new Vector3(point.Position.X, point.Position.Y, point.Position.Z));
    }
}
