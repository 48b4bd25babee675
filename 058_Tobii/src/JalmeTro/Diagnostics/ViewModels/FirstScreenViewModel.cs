using System.Windows;
using Tobii.JalmeTro.Configuration.Common;

namespace Tobii.JalmeTro.Diagnostics.ViewModels
{
    /// <summary>
    /// Holds a help text; assigning the value it already has leaves the field untouched.
    /// </summary>
    public class FirstScreenViewModel : DependencyObject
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
                }
            }
        }
    }
}
