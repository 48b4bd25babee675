/*
 * Measures how far the mouth is open from the vertical distance between the upper and lower lip
 * centre points, scaled by SettingUnitsScalingFactor and mapped through mouthOpenDeltaYRange.
 */
using Tobii.AvatarCommunication.FaceData;

internal class MouthOpenExpression : Expression
{
    protected override float GetSmoothing(AvatarAnimationDataSettings settings)
    {
        return settings.mouthOpenFiltering;
    }

    protected override float? UpdateFromAnimationDataInternal(AvatarAnimationDataSettings settings, AvatarAnimationData data)
    {
        var uLip = data.TryGetFacialLandmark(FacialLandmarkGroupId.Mouth, FacialLandmarkId.MouthUpperLipBottomCenter);
        var lLip = data.TryGetFacialLandmark(FacialLandmarkGroupId.Mouth, FacialLandmarkId.MouthLowerLipTopCenter);
        if (uLip != null && lLip != null)
        {
            var value = uLip.PositionInFaceSpace.y - lLip.PositionInFaceSpace.y;
            return settings.mouthOpenDeltaYRange.GetNormalized(value * SettingUnitsScalingFactor);
        }
        else
        {
            // If either lip point is missing or invalid, the method returns null and the base
            // class holds or relaxes the value.
            return null;
        }
    }
}
