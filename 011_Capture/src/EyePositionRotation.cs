/*
 * Estimates where one eye looks by placing its centre landmark within the box formed by the eye's
 * corner and lid points, smoothing the result, and turning it into a rotation relative to the
 * head. AvatarAnimationData feeds it landmarks each frame. It may copy one eye into the other with
 * SetRotationFrom, and it may overwrite the filtered centres to average both eyes.
 */
using UnityEngine;

internal class EyePositionRotation
{
    public SmoothFloat CenterXFiltered;
    public SmoothFloat CenterYFiltered;
    private RangeNormalizer _eyeCenterXDegreeRange;
    private RangeNormalizer _eyeCenterYDegreeRange;
    private float _attenuationScaling;

    public Quaternion RotationRelativeToHead
    {
        get
        {
            // Scales the filtered centres by the attenuation and maps them to degrees through the
            // ranges. The vertical centre becomes the rotation about X, and the horizontal centre
            // becomes the rotation about Y.
            return Quaternion.Euler(
                _eyeCenterYDegreeRange.GetDenormalized(CenterYFiltered * _attenuationScaling),
                _eyeCenterXDegreeRange.GetDenormalized(CenterXFiltered * _attenuationScaling),
                0
            );
        }
    }

    public bool IsValid { get; private set; }

    internal void UpdateFromAnimationData(AvatarAnimationDataSettings settings, FacialLandmark center, FacialLandmark leftCorner, FacialLandmark rightCorner, FacialLandmark top, FacialLandmark bottom, RangeNormalizer eyeCenterXDegreeRange)
    {
        _eyeCenterXDegreeRange = eyeCenterXDegreeRange;
        _eyeCenterYDegreeRange = settings.eyeCenterYDegreeRange;
        _attenuationScaling = settings.AttenuationScaling;

        CenterXFiltered.Smoothing = settings.eyeCenterFiltering;
        CenterYFiltered.Smoothing = settings.eyeCenterFiltering;

        // Any missing or invalid landmark makes the eye invalid, and its filters then keep their
        // previous values.
        IsValid = center != null && rightCorner != null && leftCorner != null && top != null && bottom != null;

        if (IsValid)
        {
            // Normalize X pos based on themselves
            var rangeCenterX = new RangeNormalizer(leftCorner.PositionInFaceSpace.x, rightCorner.PositionInFaceSpace.x);
            // The vertical position is likewise measured between the bottom and top points of the
            // same frame, so the result depends on where the centre sits between the lids, not on
            // absolute coordinates.
            var rangeCenterY = new RangeNormalizer(bottom.PositionInFaceSpace.y, top.PositionInFaceSpace.y);

            CenterXFiltered.Update(rangeCenterX.GetNormalized(center.PositionInFaceSpace.x));
            CenterYFiltered.Update(rangeCenterY.GetNormalized(center.PositionInFaceSpace.y));
        }
    }

    internal void SetRotationFrom(EyePositionRotation that)
    {
        // Fed through Update rather than forced, so the copied values are smoothed like a normal
        // sample.
        CenterXFiltered.Update(that.CenterXFiltered);
        CenterYFiltered.Update(that.CenterYFiltered);
    }
}
