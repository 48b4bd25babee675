using System.ComponentModel;

namespace Briteza.Overlays.Core.Models
{
    /// <summary>
    /// Base for observable models: setters call RaisePropertyChanged with the property name.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
