/*
 * Carries the new text and the current suggestions to PredictionChanged handlers.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Models.Prediction
{
    using System;
    using System.Collections.ObjectModel;

    public class PredictionEventArgs : EventArgs
    {
        public PredictionEventArgs(string newText, IPredictionItem[] predictions)
        {
            this.Text = newText;
            // A null array becomes an empty collection, so handlers can iterate Predictions
            // without a null check; the wrapper is read-only but does not copy the array.
            this.Predictions = new ReadOnlyCollection<IPredictionItem>(predictions ?? new IPredictionItem[0]);
        }

        public ReadOnlyCollection<IPredictionItem> Predictions { get; private set; }

        public string Text { get; private set; }
    }
}
