/*
 * Supplies the snapping limits: maximum snapping distance and inner base margin.
 */
namespace Tobii.EyeX.Interaction.Core.Snapping
{
    public interface ISnappingConfigurationProvider
    {
        double MaxSnappingDistance { get; }
        double SnappingInnerBaseMargin { get; }
    }
}
