/*
 * Turns a gaze point sample's X and Y into the Tobii mathematics Vector2 chosen by the alias.
 */
using Tobii.Interaction;
using Vector2 = Tobii.Tech.NETCommon.Mathematics.Vector2;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class GazePointDataExtensions
    {
        public static Vector2 ToVector2(this GazePointData gazePointData)
        {
            return new Vector2(gazePointData.X, gazePointData.Y);
        }
    }
}
