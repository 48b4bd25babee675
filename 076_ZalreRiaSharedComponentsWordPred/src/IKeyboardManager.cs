/*
 * Declares a disposable contract that holds a prediction model, writes plain or predicted text
 * into an ITargetWindow, and regenerates predictions from context and the current verbatim input.
 */
namespace ZalreRia.SharedComponents.WordPrediction
{
    using System;
	using Prediction = ZalreRia.SharedComponents.WordPrediction.Models.Prediction;

    public interface IKeyboardManager : IDisposable
    {
        Prediction.IPrediction Prediction { get; }

        void WritePredictedText(string text, ITargetWindow targetWindow);

        void WriteText(string text, ITargetWindow targetWindow);

        void GenerateNewPredictions(string context, string currentVerbatimInput, bool onlyLowercaseOnEmptyContext);
    }
}
