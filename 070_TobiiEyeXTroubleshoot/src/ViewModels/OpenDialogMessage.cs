/*
 * Message asking the main conductor to open a dialog of the given type, passing Parameter to its
 * constructor.
 */
using System;

namespace Tobii.EyeX.Troubleshoot.ViewModels
{
    public class OpenDialogMessage
    {
        public Type ViewModelType { get; }
        public object Parameter { get; }
        public OpenDialogMessage(Type viewModelType, object parameter)
        {
            ViewModelType = viewModelType;
            Parameter = parameter;
        }
    }
}
