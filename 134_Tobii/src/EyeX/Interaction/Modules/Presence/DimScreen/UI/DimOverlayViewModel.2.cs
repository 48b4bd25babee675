namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen.UI
{
    using System.ComponentModel;

    /// <summary>
    /// The dim overlay view model.
    /// </summary>
    public class DimOverlayViewModel : INotifyPropertyChanged
    {
        private double _opacity;

        /// <summary>
        /// The property changed event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets Opacity
        /// </summary>
        public double Opacity
        {
            get
            {
                return this._opacity;
            }

            set
            {
                // PropertyChanged is raised on every set, even when the value is unchanged. No
                // range check is made.
                this._opacity = value;
                this.OnPropertyChanged("Opacity");
            }
        }

        /// <summary>
        /// The on property changed.
        /// </summary>
        /// <param name="name">
        /// property name.
        /// </param>
        protected void OnPropertyChanged(string name)
        {
            // The null-conditional call reads the handler once, so an unsubscribe between the
            // check and the call cannot cause a null call.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
