/*
 * Snapping contracts: a clamper that adjusts a point in place and reports success with a bool, a
 * provider of two snapping distances, and an assistant that returns a target position from a
 * fallback point, optionally with an overridden inner margin.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Snapping
{
    public interface IBoundsClamper
    {
        bool TryClamp(ref Vector2 target);
    }

    public interface ISnappingConfigurationProvider
    {
        double MaxSnappingDistance { get; }
        double SnappingInnerBaseMargin { get; }
    }

    public interface ISnappingAssistant
    {
        Vector2 GetTargetPosition(Vector2 fallback);
        Vector2 GetTargetPosition(Vector2 fallback, double overrideInnerBaseMargin);
    }
}
