/*
 * In-memory implementation of IPredictionOptions: only CurrentLanguagePack raises PropertyChanged,
 * Save does nothing and SettingsFolderPath is always empty.
 */
namespace ZalreRia.SharedComponents.WordPrediction
{
    using ZalreRia.SharedComponents.WordPrediction.Utilities;

    public class PredictionOptions : NotifyPropertyChanged, IPredictionOptions
    {
        private string _currentLanguagePack;

        public bool IsApplicationLanguagePack { get; set; }

        public bool AutoCorrect { get; set; }

        public string CurrentLanguagePack
        {
            get { return _currentLanguagePack; }
            set
            {
                // Assigning the same value again raises no notification.
                if (_currentLanguagePack != value)
                {
                    _currentLanguagePack = value;
                    // The lambda form supplies the name "CurrentLanguagePack" without a string
                    // literal.
                    OnPropertyChanged(() => CurrentLanguagePack);
                }
            }
        }

        public bool IsPredictionActive { get; set; }

        /// <summary>
        /// Has a public setter here, although the interface exposes only the getter.
        /// </summary>
        public int MaxPredictionCount { get; set; }

        public string SettingsFolderPath
        {
            get
            {
                return string.Empty;
            }
        }

        public void Save() {}
    }
}
