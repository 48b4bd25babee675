/*
 * Copies a fixation sample's X and Y into a new mathematics-library Vector2.
 */
using Tobii.Interaction;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Foundation.Extensions
{
    public static class FixationDataExtensions
    {
        public static Vector2 ToVector2(this FixationData fixationData)
        {
            return new Vector2(fixationData.X, fixationData.Y);
        }
    }
}
