/*
 * Estimates a smile from the heights of two Mouth group points, each scaled and mapped through
 * smileMouthCornerPointYRange and then averaged.
 */
using System.Collections.Generic;
using Tobii.AvatarCommunication.FaceData;
using System.Linq;

internal class SmileExpression : Expression
{
    protected override float GetSmoothing(AvatarAnimationDataSettings settings)
    {
        return settings.smileFiltering;
    }

    protected override float? UpdateFromAnimationDataInternal(AvatarAnimationDataSettings settings, AvatarAnimationData data)
    {
        // Either point alone is enough. With both, the result is their mean: 0.3 and 0.5 give 0.4.
        // With neither, the method returns null.
        List<float> values = new List<float>();
        var rOut = data.TryGetFacialLandmark(FacialLandmarkGroupId.Mouth, FacialLandmarkId.RightEyeInnerCorner);
        if (rOut != null)
        {
            values.Add(settings.smileMouthCornerPointYRange.GetNormalized(rOut.PositionInFaceSpace.y * SettingUnitsScalingFactor));
        }
        var rIn = data.TryGetFacialLandmark(FacialLandmarkGroupId.Mouth, FacialLandmarkId.RightEyeOuterCorner);
        if (rIn != null)
        {
            values.Add(settings.smileMouthCornerPointYRange.GetNormalized(rIn.PositionInFaceSpace.y * SettingUnitsScalingFactor));
        }
        return values.Any() ? values.Average() : (float?)null;
    }
}
