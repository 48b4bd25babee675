/*
 * Converts tracker-space values to Unity space. Landmark positions mirror X. Head positions flip Z
 * and divide by 1000. Head rotations negate X and Y and treat the components as radians.
 */
using System;
using UnityEngine;

internal static class CoordinateTransformations
{
    public static Vector3 FromTobiiSpaceLandmarkPos(Vector3 tobiiSpacePos)
    {
        return new Vector3(-tobiiSpacePos.x, tobiiSpacePos.y, tobiiSpacePos.z);
    }

    /// <summary>
    /// Copies at most the first three elements, leaving the rest zero. For example, {100, 200, 300}
    /// becomes (0.1, 0.2, -0.3).
    /// </summary>
    public static Vector3 FromTobiiSpaceHeadPos(float[] tobiiSpacePos)
    {
        var val = Vector3.zero;
        for (var i = 0; i < Math.Min(tobiiSpacePos.Length, 3); i++)
        {
            val[i] = tobiiSpacePos[i];
        }

        return FromTobiiSpaceHeadPos(val);
    }

    public static Vector3 FromTobiiSpaceHeadPos(Vector3 tobiiSpacePos)
    {
        return new Vector3(tobiiSpacePos.x, tobiiSpacePos.y, -tobiiSpacePos.z) / 1000f;
    }
    
    public static Quaternion FromTobiiSpaceRot(float[] tobiiSpaceEulerDegs)
    {
        var val = Vector3.zero;
        for (var i = 0; i < Math.Min(tobiiSpaceEulerDegs.Length, 3); i++)
        {
            val[i] = tobiiSpaceEulerDegs[i];
        }

        return FromTobiiSpaceHeadRot(val);
    }

    public static Quaternion FromTobiiSpaceHeadRot(Vector3 tobiiSpaceEulerDegs)
    {
        // Each component is converted from radians to degrees before the quaternion is built.
        return new Quaternion
        {
            eulerAngles = new Vector3(-tobiiSpaceEulerDegs.x * Mathf.Rad2Deg, -tobiiSpaceEulerDegs.y * Mathf.Rad2Deg, tobiiSpaceEulerDegs.z * Mathf.Rad2Deg)
        };
    }
}
