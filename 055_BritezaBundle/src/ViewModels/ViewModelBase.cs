/*
 * Root of the view models, combining the dispose pattern with property change notification.
 * CallerMemberName lets setters call RaisePropertyChanged without naming the property.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Briteza.Bundle.Utils;

namespace Briteza.Bundle.ViewModels
{
    public abstract class ViewModelBase : DisposableBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
