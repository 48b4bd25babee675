/*
 * Turns one frame of raw facial landmark data into a filtered head pose, per-eye gaze rotations
 * and normalized expression values for an avatar. UpdateFromRawFacialLandmarks is the single entry
 * point. It updates the head pose, rebuilds the landmark lookup, and then lets each Expression and
 * EyePositionRotation read landmarks back through TryGetFacialLandmark, so the lookup must be
 * rebuilt before any of them run. The same settings object goes to every part, and
 * AttenuationScaling is written back into it at the end of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tobii.AvatarCommunication.FaceData;

public class AvatarAnimationData
{
    /// <summary>
    /// Rebuilt from scratch on every update and keyed by group, so TryGetFacialLandmark can find a
    /// landmark by group and index.
    /// </summary>
    internal Dictionary<FacialLandmarkGroupId, FacialLandmarkGroup> FacialLandmarks = new Dictionary<FacialLandmarkGroupId, FacialLandmarkGroup>();

    internal HeadPositionRotation HeadPosition { get; } = new HeadPositionRotation();
    internal EyePositionRotation LeftEyePositionRotation { get; } = new EyePositionRotation();
    internal EyePositionRotation RightEyePositionRotation { get; } = new EyePositionRotation();
    internal Expression EyebrowsRaised { get; } = new EyebrowsRaisedExpression();
    internal Expression JawRight { get; } = new JawRightExpression();
    internal Expression MouthOpen { get; } = new MouthOpenExpression();
    internal Expression MouthWidth { get; } = new MouthWidthExpression();
    internal Expression Smile { get; } = new SmileExpression();
    internal Expression RightEyeClosed { get; } = new RightEyeClosedExpression();
    internal Expression LeftEyeClosed { get; } = new LeftEyeClosedExpression();

    public bool IsValid = false;

    /// <summary>
    /// When true, at least one of the individual eye position/rotations is valid. 
    /// This happens when only one eye is visible.
    /// </summary>
    public bool EyeRotationIsValid { get { return IsValid && (RightEyePositionRotation.IsValid || LeftEyePositionRotation.IsValid); } }

    /// <summary>
    /// Returns null in three cases: the group is absent from this frame, the group has no landmark
    /// at that index, or mustBeValid is set and the landmark is flagged invalid. Callers treat null
    /// as "not available" and skip that point.
    /// </summary>
    internal FacialLandmark TryGetFacialLandmark(FacialLandmarkGroupId groupId, FacialLandmarkId index, bool mustBeValid = true)
    {
        FacialLandmarkGroup group;
        if (!FacialLandmarks.TryGetValue(groupId, out group))
        {
            return null;
        }
        FacialLandmark landmark = group.Get(index);
        if (landmark == null)
        {
            return null;
        }
        if (mustBeValid && !landmark.IsValid)
        {
            return null;
        }
        return landmark;
    }

    public void UpdateFromRawFacialLandmarks(FacialLandmarksData rawFacialLandmarks, AvatarAnimationDataSettings settings)
    {
        // Without settings nothing is updated, so every value keeps what it held after the
        // previous call.
        if (settings == null)
        {
            return;
        }
        // The head pose is converted from tracker space and filtered on every call, before and
        // regardless of the validity check below.
        HeadPosition.UpdateFromAnimationData(settings, CoordinateTransformations.FromTobiiSpaceHeadPos(rawFacialLandmarks.pos), CoordinateTransformations.FromTobiiSpaceRot(rawFacialLandmarks.rot));

        IsValid = rawFacialLandmarks.IsValid();

        // Cleared so that landmarks from an earlier frame never survive into this one.
        FacialLandmarks.Clear();
        foreach (var pointGroup in rawFacialLandmarks.Points.Values.GroupBy(p => p.GroupNumber))
        {
            // Each group becomes a dense array indexed by GroupIndex, from 0 to the largest index
            // seen. For example, indices 0, 1 and 3 give four slots, and slot 2 is built from a
            // null point. If two points share an index, only the first one is used.
            var group = new FacialLandmarkGroup((FacialLandmarkGroupId)pointGroup.Key,
                Enumerable.Range(0, pointGroup.Max(p => p.GroupIndex) + 1)
                      .Select(num => pointGroup.FirstOrDefault(g => g.GroupIndex == num)) //might be null or empty
                      .Select(p => new FacialLandmark(p))
                      .ToArray()
            );
            FacialLandmarks.Add(group.Id, group);
        }

        // The expressions run after the lookup is rebuilt. They, and the eye updates below, read
        // settings.AttenuationScaling before it is recomputed at the end of this method, so they
        // use the value left by the previous call.
        MouthOpen.UpdateFromAnimationData(settings, this);
        EyebrowsRaised.UpdateFromAnimationData(settings, this);
        JawRight.UpdateFromAnimationData(settings, this);
        MouthWidth.UpdateFromAnimationData(settings, this);
        Smile.UpdateFromAnimationData(settings, this);

        RightEyeClosed.UpdateFromAnimationData(settings, this);
        LeftEyeClosed.UpdateFromAnimationData(settings, this);

        RightEyePositionRotation.UpdateFromAnimationData(
            settings,
            TryGetFacialLandmark(FacialLandmarkGroupId.RightEye, FacialLandmarkId.RightEyeCenter),
            TryGetFacialLandmark(FacialLandmarkGroupId.RightEye, FacialLandmarkId.RightEyeInnerCorner),
            TryGetFacialLandmark(FacialLandmarkGroupId.RightEye, FacialLandmarkId.RightEyeOuterCorner),
            TryGetFacialLandmark(FacialLandmarkGroupId.RightEye, FacialLandmarkId.RightEyeTop),
            TryGetFacialLandmark(FacialLandmarkGroupId.RightEye, FacialLandmarkId.RightEyeBottom),
            settings.rightEyeCenterXDegreeRange
        );

        LeftEyePositionRotation.UpdateFromAnimationData(
            settings,
            TryGetFacialLandmark(FacialLandmarkGroupId.LeftEye, FacialLandmarkId.RightEyeCenter),
            TryGetFacialLandmark(FacialLandmarkGroupId.LeftEye, FacialLandmarkId.RightEyeInnerCorner),
            TryGetFacialLandmark(FacialLandmarkGroupId.LeftEye, FacialLandmarkId.RightEyeOuterCorner),
            TryGetFacialLandmark(FacialLandmarkGroupId.LeftEye, FacialLandmarkId.RightEyeTop),
            TryGetFacialLandmark(FacialLandmarkGroupId.LeftEye, FacialLandmarkId.RightEyeBottom),
            settings.leftEyeCenterXDegreeRange
        );

        // Use one eye position if the other is not valid, only used when the user is turning away from the tracker:
        if (LeftEyePositionRotation.IsValid && !RightEyePositionRotation.IsValid)
        {
            // The invalid eye's own update left its filters untouched, so copying the valid eye's
            // centres makes it follow the visible eye instead of holding a stale value.
            RightEyePositionRotation.SetRotationFrom(LeftEyePositionRotation);
        }
        if (RightEyePositionRotation.IsValid && !LeftEyePositionRotation.IsValid)
        {
            LeftEyePositionRotation.SetRotationFrom(RightEyePositionRotation);
        }

        if (
            FacialLandmarksProvider.Instance != null && FacialLandmarksProvider.Instance.AverageEyePositionLandmarks
        )
        {
            // When the provider requests it, both eyes are forced to the mean of their filtered
            // centres. For example, X values 0.2 and 0.6 both become 0.4, so the eyes always move
            // together.
            var eyeCenterXAverage = ((float)(RightEyePositionRotation.CenterXFiltered) + (float)(LeftEyePositionRotation.CenterXFiltered)) / 2f;
            RightEyePositionRotation.CenterXFiltered.ForceValue(eyeCenterXAverage);
            LeftEyePositionRotation.CenterXFiltered.ForceValue(eyeCenterXAverage);

            var eyeCenterYAverage = ((float)(RightEyePositionRotation.CenterYFiltered) + (float)(LeftEyePositionRotation.CenterYFiltered)) / 2f;
            RightEyePositionRotation.CenterYFiltered.ForceValue(eyeCenterYAverage);
            LeftEyePositionRotation.CenterYFiltered.ForceValue(eyeCenterYAverage);
        }

        if (settings.AttenuateFaceExpressionsByRotation)
        {
            // Euler pitch comes in 0..360, and values above 180 are the other direction of tilt.
            // So 360 minus the angle gives its size: 350 becomes 10 and is measured against the
            // pitch-up range. The scale is 1 minus the normalized amount, clamped to 0..1, so a
            // larger pitch damps expressions more.
            float headPitch = HeadPosition.Rotation.eulerAngles.x;
            settings.AttenuationScaling = (headPitch > 180) ?
                Mathf.Clamp01(1f - settings.attenuationPitchUpAbsDegRange.GetNormalized(360f - headPitch)) :
                Mathf.Clamp01(1f - settings.attenuationPitchDownAbsDegRange.GetNormalized(headPitch));
        }
        else
        {
            // With attenuation off, the scale is reset to 1 so that a value left from an earlier
            // call does not keep damping expressions.
            settings.AttenuationScaling = 1f;
        }
    }
}
