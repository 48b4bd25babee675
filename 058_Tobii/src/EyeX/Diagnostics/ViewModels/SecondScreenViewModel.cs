/*
 * Holds one help text that sends a change notification only when the value really changes.
 */
using Tobii.Configuration.Common.Utils;

namespace Tobii.EyeX.Diagnostics.ViewModels
{
    public class SecondScreenViewModel : PropertyChangedBase
    {
        private string _myHelp;
        public string MyHelp
        {
            get { return _myHelp; }
            set
            {
                if (_myHelp != value)
                {
                    _myHelp = value;
                    NotifyPropertyChanged("MyHelp");
                }
            }
        }
    }
}
