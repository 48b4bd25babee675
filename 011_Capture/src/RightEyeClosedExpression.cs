/*
 * Measures how closed the right eye is from the vertical gap between the upper and lower lid
 * points of the RightEye group, scaled and mapped through eyesClosedLidsDeltaYRange. It shares its
 * smoothing and range with LeftEyeClosedExpression.
 */
using Tobii.AvatarCommunication.FaceData;

internal class RightEyeClosedExpression : Expression
{
    protected override float GetSmoothing(AvatarAnimationDataSettings settings)
    {
        return settings.eyesClosedFiltering;
    }

    protected override float? UpdateFromAnimationDataInternal(AvatarAnimationDataSettings settings, AvatarAnimationData data)
    {
        var rTop = data.TryGetFacialLandmark(FacialLandmarkGroupId.RightEye, FacialLandmarkId.RigthEyeUpperEyelid);
        var rBottom = data.TryGetFacialLandmark(FacialLandmarkGroupId.RightEye, FacialLandmarkId.RightEyeLowerEyelid);
        if (rTop != null && rBottom != null)
        {
            var value = rTop.PositionInFaceSpace.y - rBottom.PositionInFaceSpace.y;
            return settings.eyesClosedLidsDeltaYRange.GetNormalized(value * SettingUnitsScalingFactor);
        }
        // Returns null when either lid point is missing or invalid.
        return null;
    }
}
