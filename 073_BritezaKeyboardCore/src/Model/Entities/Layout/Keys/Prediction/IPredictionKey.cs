/*
 * Key that shows a prediction string in a given Order slot; the string can be replaced through
 * UpdatePrediction.
 */
namespace Briteza.Keyboard.Core.Model.Entities.Layout.Keys.Prediction
{
    public interface IPredictionKey : IKey
    {
        int Order { get; set; }

        string Prediction { get; set; }

        void UpdatePrediction(string prediction);
    }
}
