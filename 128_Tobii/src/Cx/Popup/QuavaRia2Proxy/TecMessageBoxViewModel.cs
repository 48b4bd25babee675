/*
 * Holds the message text, button label, image and indicator color for a message box view, and
 * raises PropertyChanged with the property's name after each assignment so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Tobii.Cx.Popup.QuavaRia.Common;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Pen = System.Windows.Media.Pen;

namespace Tobii.Cx.Popup.QuavaRia2Proxy
{
	class TecMessageBoxViewModel : INotifyPropertyChanged
	{
		private string _message = string.Empty;
		private string _buttonText = string.Empty;
		private Color _indicatorColor = Colors.White;
		private System.Windows.Media.Imaging.BitmapSource _image;

		public string Message
		{
			get { return _message; }

			set
			{
				// Null is rejected, so readers always get a string, which starts out empty.
				if (value == null) throw new ArgumentNullException("value");
				_message = value;
				OnPropertyChanged("Message");
			}
		}

		public string ButtonText
		{
			get { return _buttonText; }

			set
			{
				if (value == null) throw new ArgumentNullException("value");
				_buttonText = value;
				OnPropertyChanged("ButtonText");
			}
		}

		public System.Windows.Media.Imaging.BitmapSource Image
		{
			get { return _image; }

			set
			{
				// Image starts null until first set, but cannot be set back to null afterward.
				if (value == null) throw new ArgumentNullException("value");
				_image = value;
				OnPropertyChanged("Image");
			}
		}


		public Color IndicatorColor
		{
			get { return _indicatorColor; }
			set
			{
				// No equality check, so assigning the current color still raises the event.
				_indicatorColor = value;
				OnPropertyChanged("IndicatorColor");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			var e = new PropertyChangedEventArgs(propertyName);
			// The event is null while nobody subscribes, so invoking it unchecked would throw.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}
	}
}
