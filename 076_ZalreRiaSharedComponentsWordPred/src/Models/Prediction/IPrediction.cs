/*
 * Defines a disposable prediction model that raises PredictionChanged with new suggestions,
 * returns display text by index, computes the correction for a chosen prediction, and learns or
 * forgets trained context.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Models.Prediction
{
    using System;

    public interface IPrediction : IDisposable
    {
        event EventHandler<PredictionEventArgs> PredictionChanged;

        string GetDisplayText(int index);

        PredictionResultItem GetPredictionItemCorrection(string context, string prediction);

        void SetPredictionsCount(int count);

        void GenerateNewPredictions(string text, bool onlyLowercase);

        void TrainPrediction(string context);

        void ClearTrainedPredictions();
    }
}
