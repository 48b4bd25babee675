/*
 * Picks a snapping target position from a fallback point, optionally overriding the inner base
 * margin.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Snapping
{
    public interface ISnappingAssistant
    {
        Vector2 GetTargetPosition(Vector2 fallback);
        Vector2 GetTargetPosition(Vector2 fallback, double overrideInnerBaseMargin);
    }
}
