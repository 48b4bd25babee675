/*
 * Binding source holding an overlay opacity; every Opacity assignment raises PropertyChanged for
 * "Opacity", even when the value is unchanged.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen.UI
{
    using System.ComponentModel;

    public class DimOverlayViewModel : INotifyPropertyChanged
	{
		private double _opacity;

        public event PropertyChangedEventHandler PropertyChanged;

        public double Opacity
		{
			get => _opacity;
			set
			{
				_opacity = value;
                OnPropertyChanged("Opacity");
            }
		}

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler first prevents a null call if the last subscriber detaches
            // between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
