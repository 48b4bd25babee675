/*
 * Holds the text, image and indicator color a message box binds to, raising PropertyChanged with
 * the property's name on every assignment so bound controls refresh.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Tobii.UpdateNotifier.Presentation.Dialogs
{
    internal class MessageBoxViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Strings start empty rather than null, matching the setters, which reject null.
        /// </summary>
        private string _message = string.Empty;
        private string _buttonText = string.Empty;
        /// <summary>
        /// Unlike the strings, the image starts null and stays null until assigned, although its
        /// setter refuses null.
        /// </summary>
        private BitmapSource _image;
        private Color _indicatorColor = Colors.White;

        public string Message
        {
            get
            {
                return this._message;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this._message = value;
                this.OnPropertyChanged("Message");
            }
        }

        public string ButtonText
        {
            get
            {
                return this._buttonText;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this._buttonText = value;
                this.OnPropertyChanged("ButtonText");
            }
        }

        public BitmapSource Image
        {
            get
            {
                return this._image;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this._image = value;
                this.OnPropertyChanged("Image");
            }
        }

        public Color IndicatorColor
        {
            get
            {
                return this._indicatorColor;
            }

            set
            {
                // Color is a value type, so no null check applies; like the other setters, this
                // raises the event even when the value is unchanged.
                this._indicatorColor = value;
                this.OnPropertyChanged("IndicatorColor");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var eventArgs = new PropertyChangedEventArgs(propertyName);

            // Raises nothing when no handler is attached; the string passed must match the
            // property name exactly for bindings to update.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, eventArgs);
            }
        }
    }
}
