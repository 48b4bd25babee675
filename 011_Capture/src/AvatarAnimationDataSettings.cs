/*
 * Holds the tuning values that AvatarAnimationData and its parts read on every update. These are
 * the smoothing amounts for each filtered value, the ranges that map landmark coordinates to
 * expression values, and the eye rotation angle ranges. The class is serializable with public
 * fields, so Unity can show and edit it in the inspector. AttenuationScaling is not only a
 * setting: AvatarAnimationData overwrites it on each update, and the expressions and eyes read it
 * back.
 */
using UnityEngine;

[System.Serializable]
public class AvatarAnimationDataSettings
{
    [Header("Smoothing filters\n")]
    public float headPositionFiltering = 0.1f;
    public float headRotationFiltering = 0.07f;
    public float mouthOpenFiltering = 0.03f;
    public float eyebrowsRaisedFiltering = 0.03f;
    public float jawRightSignedFiltering = 0.03f;
    public float smileFiltering = 0.03f;
    public float eyesClosedFiltering = 0.03f;
    public float eyeCenterFiltering = 0.03f;
    public float mouthWidthFiltering = 0.03f;
    public float mouthWidthNeutralFiltering = 15f;
    /// <summary>
    /// Multiplies landmark coordinates before they are compared with the point ranges below.
    /// </summary>
    public float UnitsScalingFactor = 1f;
    public float AttenuationScaling = 1f;

    [Header("Point-ranges for facial expressions\n")]
    public RangeNormalizer mouthOpenDeltaYRange = new RangeNormalizer(0f, 50f);
    public RangeNormalizer eyebrowInnerPointYRange = new RangeNormalizer(16, 33);
    public RangeNormalizer eyebrowMiddlePointYRange = new RangeNormalizer(18, 38);
    public RangeNormalizer eyebrowOuterPointYRange = new RangeNormalizer(13, 26);
    public RangeNormalizer jawMiddlePointXRange = new RangeNormalizer(-7, 7);
    public RangeNormalizer smileMouthCornerPointYRange = new RangeNormalizer(-70, -58);
    /// <summary>
    /// Here the first bound is larger than the second, the reverse of the other point ranges in
    /// this class.
    /// </summary>
    public RangeNormalizer eyesClosedLidsDeltaYRange = new RangeNormalizer(6.7f, 0);
    public RangeNormalizer mouthWidthDeltaXRange = new RangeNormalizer(45f, 60f); // BAF-117
    public RangeNormalizer attenuationPitchUpAbsDegRange = new RangeNormalizer(10f, 20f);
    public RangeNormalizer attenuationPitchDownAbsDegRange = new RangeNormalizer(8f, 18f);

    [Header("Eye Center Euler Angles")]
    public RangeNormalizer leftEyeCenterXDegreeRange = new RangeNormalizer(-60, 60);
    public RangeNormalizer rightEyeCenterXDegreeRange = new RangeNormalizer(-60, 60);
    public RangeNormalizer eyeCenterYDegreeRange = new RangeNormalizer(-80, 40);
    /// <summary>
    /// When set, an expression with no usable landmarks is filtered back toward zero. Otherwise it
    /// holds its last value.
    /// </summary>
    public bool NeutralExpressionOnInvalidLandmarks;

    [Header("Attenuation of facial expressions\n")]
    public bool AttenuateFaceExpressionsByRotation = false;
}
