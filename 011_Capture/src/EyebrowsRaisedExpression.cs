/*
 * Computes how raised the eyebrows are as the average of up to six normalized heights: an inner,
 * middle and outer point in each of the RightEyebrow and LeftEyebrow groups. Each point is scaled
 * by SettingUnitsScalingFactor and mapped through the range for its position. Missing or invalid
 * points are skipped.
 */
using System.Collections.Generic;
using Tobii.AvatarCommunication.FaceData;
using System.Linq;

internal class EyebrowsRaisedExpression : Expression
{
    protected override float GetSmoothing(AvatarAnimationDataSettings settings)
    {
        return settings.eyebrowsRaisedFiltering;
    }

    protected override float? UpdateFromAnimationDataInternal(AvatarAnimationDataSettings settings, AvatarAnimationData data)
    {
        // Only points that were found are averaged, so one visible eyebrow still yields a value.
        List<float> values = new List<float>();
        var rInner = data.TryGetFacialLandmark(FacialLandmarkGroupId.RightEyebrow, FacialLandmarkId.RightEyeInnerCorner);
        if (rInner != null)
        {
            values.Add(settings.eyebrowInnerPointYRange.GetNormalized(rInner.PositionInFaceSpace.y * SettingUnitsScalingFactor));
        }
        var rMid = data.TryGetFacialLandmark(FacialLandmarkGroupId.RightEyebrow, FacialLandmarkId.RigthEyeUpperEyelid);
        if (rMid != null)
        {
            values.Add(settings.eyebrowMiddlePointYRange.GetNormalized(rMid.PositionInFaceSpace.y * SettingUnitsScalingFactor));
        }
        var rOut = data.TryGetFacialLandmark(FacialLandmarkGroupId.RightEyebrow, FacialLandmarkId.RightEyeOuterCorner);
        if (rOut != null)
        {
            values.Add(settings.eyebrowOuterPointYRange.GetNormalized(rOut.PositionInFaceSpace.y * SettingUnitsScalingFactor));
        }
        // In the left group the ids are paired the other way round: RightEyeOuterCorner feeds the
        // inner range here, and RightEyeInnerCorner feeds the outer range.
        var lInner = data.TryGetFacialLandmark(FacialLandmarkGroupId.LeftEyebrow, FacialLandmarkId.RightEyeOuterCorner);
        if (lInner != null)
        {
            values.Add(settings.eyebrowInnerPointYRange.GetNormalized(lInner.PositionInFaceSpace.y * SettingUnitsScalingFactor));
        }
        var lMid = data.TryGetFacialLandmark(FacialLandmarkGroupId.LeftEyebrow, FacialLandmarkId.RigthEyeUpperEyelid);
        if (lMid != null)
        {
            values.Add(settings.eyebrowMiddlePointYRange.GetNormalized(lMid.PositionInFaceSpace.y * SettingUnitsScalingFactor));
        }
        var lOut = data.TryGetFacialLandmark(FacialLandmarkGroupId.LeftEyebrow, FacialLandmarkId.RightEyeInnerCorner);
        if (lOut != null)
        {
            values.Add(settings.eyebrowOuterPointYRange.GetNormalized(lOut.PositionInFaceSpace.y * SettingUnitsScalingFactor));
        }
        // For example, normalized heights 0.2, 0.4 and 0.6 average to 0.4. With no point found,
        // the method returns null and the base class decides whether to hold or relax the value.
        return values.Any() ? values.Average() : (float?)null;
    }
}
