/*
 * Measures how closed the left eye is from the vertical gap between two lid points of the LeftEye
 * group, scaled and mapped through eyesClosedLidsDeltaYRange. It returns null unless both points
 * are available.
 */
using Tobii.AvatarCommunication.FaceData;

internal class LeftEyeClosedExpression : Expression
{
    protected override float GetSmoothing(AvatarAnimationDataSettings settings)
    {
        return settings.eyesClosedFiltering;
    }

    protected override float? UpdateFromAnimationDataInternal(AvatarAnimationDataSettings settings, AvatarAnimationData data)
    {
        var lTop = data.TryGetFacialLandmark(FacialLandmarkGroupId.LeftEye, FacialLandmarkId.RigthEyeUpperEyelid);
        var lBottom = data.TryGetFacialLandmark(FacialLandmarkGroupId.LeftEye, FacialLandmarkId.RightEyeLowerEyelid);
        if (lTop != null && lBottom != null)
        {
            // Top minus bottom, so the gap shrinks toward zero as the lids close.
            var value = lTop.PositionInFaceSpace.y - lBottom.PositionInFaceSpace.y;
            return settings.eyesClosedLidsDeltaYRange.GetNormalized(value * SettingUnitsScalingFactor);
        }
        return null;
    }
}
