/*
 * Holds the result built by PredictionResultItemFactory: a count of trailing characters to remove
 * and the text to write; the constructor is the only place that sets either value.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Models.Prediction
{
    public class PredictionResultItem
    {
        public PredictionResultItem(int numberOfCharactersToRemove, string textToWrite)
        {
            this.TextToWrite = textToWrite;
            this.NumberOfCharactersToRemove = numberOfCharactersToRemove;
        }

        public int NumberOfCharactersToRemove { get; private set; }

        public string TextToWrite { get; private set; }
    }
}
