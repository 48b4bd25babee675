/*
 * Bindable progress state for a task identified by TitleResourceKey, with three independent flags.
 * Setting one flag does not change the others, and each flag raises PropertyChanged only when its
 * value actually changes.
 */
namespace Briteza.Bundle.ViewModels
{
    public class ProgressViewModel : ViewModelBase
    {
        private bool _completed;
        private bool _failed;
        private bool _inProgress;

        public ProgressViewModel(string titleResourceKey)
        {
            TitleResourceKey = titleResourceKey;
        }

        public string TitleResourceKey { get; }

        public bool InProgress
        {
            get => _inProgress;
            set
            {
                // Skipping equal values avoids redundant notifications to bindings.
                if (_inProgress != value)
                {
                    _inProgress = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool Failed
        {
            get => _failed;
            set
            {
                if (_failed != value)
                {
                    _failed = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool Completed
        {
            get => _completed;
            set
            {
                if (_completed != value)
                {
                    _completed = value;
                    RaisePropertyChanged();
                }
            }
        }
    }
}
