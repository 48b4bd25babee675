/*
 * Contract shared by the aggregators: feed doubles with Add, read HasValue and Value, and clear
 * with Reset.
 */
namespace Tobii.EyeX.Interaction.Modules.ScreenTime.Aggregation
{
    public interface IAggregatedValue
    {
        bool HasValue { get; }
        double Value { get; }
        bool Add (double value);
        void Reset ();
    }
}
