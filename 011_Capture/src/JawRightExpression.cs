/*
 * Computes a signed sideways jaw value as the average of two estimates from the Jaw group. One
 * estimate uses a single contour point, and the other uses the midpoint of two other points. Each
 * is scaled and mapped through jawMiddlePointXRange with GetSignedNormalized.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.AvatarCommunication.FaceData;

internal class JawRightExpression : Expression
{
    protected override float GetSmoothing(AvatarAnimationDataSettings settings)
    {
        return settings.jawRightSignedFiltering;
    }

    protected override float? UpdateFromAnimationDataInternal(AvatarAnimationDataSettings settings, AvatarAnimationData data)
    {
        List<float> values = new List<float>();
        var contourPoint = data.TryGetFacialLandmark(FacialLandmarkGroupId.Jaw, FacialLandmarkId.RightEyeOuterCorner);
        if (contourPoint != null)
        {
            values.Add(settings.jawMiddlePointXRange.GetSignedNormalized(contourPoint.PositionInFaceSpace.x * SettingUnitsScalingFactor));
        }

        var r = data.TryGetFacialLandmark(FacialLandmarkGroupId.Jaw, FacialLandmarkId.RightEyeInnerCorner);
        var rTop = data.TryGetFacialLandmark(FacialLandmarkGroupId.Jaw, FacialLandmarkId.RigthEyeUpperEyelid);
        if (r != null && rTop != null)
        {
            // The midpoint needs both points and is skipped if either is missing. For example, x
            // values 2 and 4 give 3.
            var value = 0.5f * (r.PositionInFaceSpace.x + rTop.PositionInFaceSpace.x);
            values.Add(settings.jawMiddlePointXRange.GetSignedNormalized(value * SettingUnitsScalingFactor));
        }

        // Returns null when neither estimate is available.
        return values.Any() ? values.Average() : (float?)null;
    }
}
