/*
 * Measures mouth width against a slowly tracked neutral width rather than a fixed one. The range
 * used for mapping is recentred on that neutral width each frame, so the value reflects change
 * from the tracked width.
 */
using Tobii.AvatarCommunication.FaceData;

internal class MouthWidthExpression : Expression
{
    private SmoothFloat mouthWidthNeutralFiltered;

    protected override float GetSmoothing(AvatarAnimationDataSettings settings)
    {
        return settings.mouthWidthFiltering;
    }

    private bool isMouthWidthDeltaInitialized = false;
    private RangeNormalizer mouthWidthDeltaXRange;

    protected override float? UpdateFromAnimationDataInternal(AvatarAnimationDataSettings settings, 
        AvatarAnimationData data)
    {
        mouthWidthNeutralFiltered.Smoothing = settings.mouthWidthNeutralFiltering;

        // On the first call only, the range is taken from settings, and the neutral filter starts
        // at the range's centre instead of at zero.
        if (!isMouthWidthDeltaInitialized)
        {
            mouthWidthDeltaXRange = settings.mouthWidthDeltaXRange;
            mouthWidthNeutralFiltered.ForceValue(mouthWidthDeltaXRange.Center);
            isMouthWidthDeltaInitialized = true;
        }

        FacialLandmark rOut = data.TryGetFacialLandmark(FacialLandmarkGroupId.Mouth, FacialLandmarkId.RightEyeInnerCorner);
        FacialLandmark rIn = data.TryGetFacialLandmark(FacialLandmarkGroupId.Mouth, FacialLandmarkId.RightEyeOuterCorner);
        if (rOut != null && rIn != null)
        {
            var mouthWidth = rOut.PositionInFaceSpace.x - rIn.PositionInFaceSpace.x;
            // The neutral filter uses its own, usually much slower, smoothing from
            // mouthWidthNeutralFiltering, separate from the expression's smoothing.
            mouthWidthNeutralFiltered.Update(mouthWidth * SettingUnitsScalingFactor);
            // Recentres the range on the smoothed width, so the mapping follows the neutral width
            // as it drifts.
            mouthWidthDeltaXRange.Center = mouthWidthNeutralFiltered.Value;

            // BAF-117 - Invert normalized range, so we get increasing expression value when mouth is opening
            return 1f - mouthWidthDeltaXRange.GetNormalized(mouthWidth * SettingUnitsScalingFactor);
        }
        else
        {
            return null;
        }
    }
}
