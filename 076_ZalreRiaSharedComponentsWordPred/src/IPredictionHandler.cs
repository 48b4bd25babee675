/*
 * Groups the options, keyboard manager and language pack handler behind one contract, with calls
 * for user login and logout, saving settings, generating predictions, preprocessing text for a
 * target window and clearing trained predictions.
 */
namespace ZalreRia.SharedComponents.WordPrediction
{
    using LanguagePacks = ZalreRia.SharedComponents.WordPrediction.Models.LanguagePacks;

    public interface IPredictionHandler
    {
        IPredictionOptions PredictionOption { get; }

        IKeyboardManager KeyboardManager { get; }

        LanguagePacks.ILanguagePackHandler LanguagePackHandler { get; }

        void UserLoggedIn(string userSettingsPath);

        void UserLoggedOut();

        void SaveSettings();

        void GenerateNewPredictions(string text, bool onlyLowercaseOnEmptyContext);

		bool PreprocessText(string text, ITargetWindow targetWindow, bool isPrediction);

        void ClearTrainedPredictions();
    }
}
