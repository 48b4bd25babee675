/*
 * Describes prediction settings that raise change notifications; LanguagePackHandler writes
 * CurrentLanguagePack and IsApplicationLanguagePack through this interface.
 */
namespace ZalreRia.SharedComponents.WordPrediction
{
    using System.ComponentModel;

    public interface IPredictionOptions : INotifyPropertyChanged
    {
        string SettingsFolderPath { get; }

        bool AutoCorrect { get; set; }

        bool IsPredictionActive { get; set; }

        int MaxPredictionCount { get; }

        string CurrentLanguagePack { get; set; }

        bool IsApplicationLanguagePack { get; set; }

        void Save();
    }
}
