/*
 * Holds the overlay opacity for data binding and raises PropertyChanged on every assignment, even
 * when the value is unchanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tobii.Experience.Streaming.Actions.DimScreen.UI
{
    public class DimOverlayViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private double _opacity;

        public double Opacity
        {
            get => this._opacity;
            set
            {
                _opacity = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling member, so the Opacity setter raises a change
        /// named "Opacity".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
