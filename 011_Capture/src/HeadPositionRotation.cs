/*
 * Filters the tracked head position and rotation, and slowly recentres them toward a neutral pose.
 * Each update removes a slowly tracked pitch offset from the rotation, then corrects the position
 * for the input point not lying on the rotation centre, then subtracts a slowly tracked position
 * offset, all before the faster smoothing filters run. The neutral offsets use the fixed smoothing
 * NeutralOffsetTime, so lasting posture changes are absorbed gradually while quick movements still
 * show.
 */
using UnityEngine;

internal class HeadPositionRotation
{
    private const float NeutralOffsetTime = 5f;
    /// <summary>
    /// Offset between the head's rotation centre and the input head point, used by
    /// CompensateHeadPositionOffset.
    /// </summary>
    readonly Vector3 InputHeadPosOffsetFromRotationCenter = new Vector3(0f, 0.1f, 0.09f);

    private SmoothVector3 _positionFiltered;

    private SmoothRotation _rotationFiltered;

    /// <summary>
    /// Point the output position drifts back to as the position offset catches up.
    /// </summary>
    Vector3 _neutralPosition = new Vector3(0f, 0.05f, -0.65f);

    private SmoothVector3 _neutralPositionOffset;

    private SmoothFloat _neutralRotationOffset;

    public Vector3 Position { get { return _positionFiltered; } }
    public Quaternion Rotation { get { return _rotationFiltered; } }

    public HeadPositionRotation()
    {
        _neutralPositionOffset.Smoothing = NeutralOffsetTime;
        // Only the position offset is forced to zero here; the rotation offset starts from its
        // filter's default.
        _neutralPositionOffset.ForceValue(Vector3.zero);
        _neutralRotationOffset.Smoothing = NeutralOffsetTime;
    }

    internal void UpdateFromAnimationData(AvatarAnimationDataSettings settings, Vector3 position, Quaternion rotation)
    {
        _positionFiltered.Smoothing = settings.headPositionFiltering;
        _rotationFiltered.Smoothing = settings.headRotationFiltering;

        // Order matters here: the position correction uses the rotation after the neutral pitch
        // has been removed.
        rotation = MoveTowardsNeutralRotation(rotation);
        position = CompensateHeadPositionOffset(position, rotation);
        position = MoveTowardsNeutralPosition(position);

        _positionFiltered.Update(position);
        _rotationFiltered.Update(rotation);
    }

    private Quaternion MoveTowardsNeutralRotation(Quaternion rotation)
    {
        var rotationEulerAngles = rotation.eulerAngles;
        var pitchDegrees = rotationEulerAngles.x;

        if (pitchDegrees > 180.0f)
        {
            // eulerAngles reports 0..360, so pitch is wrapped to -180..180. For example, 350
            // becomes -10, so a slight upward tilt is not filtered as a large angle.
            pitchDegrees -= 360.0f;
        }
        if (pitchDegrees < -180.0f)
        {
            pitchDegrees += 360.0f;
        }

        _neutralRotationOffset.Update(pitchDegrees);
        // Removes only the smoothed pitch about the X axis; yaw and roll pass through as tracked.
        return rotation * Quaternion.Inverse(Quaternion.AngleAxis(_neutralRotationOffset.Value, Vector3.right));
    }

    private Vector3 MoveTowardsNeutralPosition(Vector3 position)
    {
        // The offset follows the head's distance from neutral, so a constant displacement is
        // gradually subtracted away and the output returns toward _neutralPosition.
        _neutralPositionOffset.Update(position - _neutralPosition);
        return position - _neutralPositionOffset;
    }

    private Vector3 CompensateHeadPositionOffset(Vector3 headPosition, Quaternion headRotation)
    {
        // At identity rotation this returns the position unchanged. Otherwise it shifts the
        // position by the difference between the offset and its rotated copy.
        return headPosition + InputHeadPosOffsetFromRotationCenter - headRotation * InputHeadPosOffsetFromRotationCenter;
    }
}
