/*
 * Treats face data as valid when it is non-null and at least one position component differs from
 * zero by 0.001 or more. Rotation values are not checked.
 */
using System;
using System.Linq;
using Tobii.AvatarCommunication.FaceData;

public static class FacialLandmarksDataExtensions
{
    private const float tolerance = .001f;

    private static bool IsEqual(float left, float right)
    {
        return Math.Abs(left - right) < tolerance;
    }
    
    public static bool IsValid(this FacialLandmarksData data)
    {
        if (data == null)
        {
            return false;
        }

        return !data.pos.All(p => IsEqual(p, 0));
    }
}
