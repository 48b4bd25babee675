/*
 * Holds a help text that a bound view can show, and raises PropertyChanged whenever a different
 * text is assigned.
 */
using System.ComponentModel;
using System.Windows;
using Tobii.Configuration.Common.Utils;

namespace Tobii.EyeX.Diagnostics.ViewModels
{
    /// <summary>
    /// Holds a help text; assigning the value it already has leaves the field untouched.
    /// </summary>
    public class FirstScreenViewModel : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _myHelp;
        public string MyHelp
        {
            get { return _myHelp; }
            set
            {
                if (_myHelp != value)
                {
                    _myHelp = value;
                    // Copying the handler to a local keeps it from turning null between the check
                    // and the call if the last listener unsubscribes.
                    var handler = PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("MyHelp"));
                    }
                }
            }
        }
    }
}
