/*
 * Holds the page view shown by the main window. Setting Current raises PropertyChanged every time,
 * even with the same control, which is how BootstrapperApp switches pages.
 */
using System.Windows.Controls;

namespace ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels
{
    public sealed class MainWindowViewModel : ViewModelBase
    {
        private UserControl _current;

        public UserControl Current
        {
            get { return _current; }
            set
            {
                _current = value;
                NotifyPropertyChanged(() => Current);
            }
        }
    }
}
