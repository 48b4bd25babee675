/*
 * Copies Stream Engine vector structs into the math library's Vector2 and Vector3, component by
 * component, with no scaling or reordering.
 */
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.EyeTracking
{
    public static class TobiiVectorExtensions
    {
        public static Vector3 ToVector3(in this TobiiVector3 value)
        {
            return new Vector3(value.x, value.y, value.z);
        }

        public static Vector2 ToVector2(in this TobiiVector2 value)
        {
            return new Vector2(value.x, value.y);
        }
    }
}
