/*
 * Accumulates doubles into one value, reported through HasValue and cleared by Reset.
 */
namespace Tobii.EyeX.Interaction.Modules.ScreenTime.Aggregation
{
    public interface IAggregatedValue
    {
        bool HasValue { get; }

        double Value { get; }

        bool Add(double value);
        void Reset();
    }
}
