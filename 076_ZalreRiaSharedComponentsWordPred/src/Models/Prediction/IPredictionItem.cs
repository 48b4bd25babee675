/*
 * Describes one suggestion: its full text, probability and size, its separators, tags and term
 * breaks, plus redeclared Equals, GetHashCode and ToString.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Models.Prediction
{
    public interface IPredictionItem
    {
        string FullPrediction { get; }

        double Probability { get; }

        uint Size { get; }

        bool Equals(object that);

        int GetHashCode();

        string[] GetSeparators();

        string[] GetTags();

        uint[] GetTermBreaks();

        string ToString();
    }
}
