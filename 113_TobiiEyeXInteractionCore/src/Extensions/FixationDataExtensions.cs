/*
 * Turns a fixation sample's X and Y into a Vector2.
 */
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class FixationDataExtensions
    {
        public static Vector2 ToVector2(this FixationData fixationData)
        {
            return new Vector2(fixationData.X, fixationData.Y);
        }
    }
}
