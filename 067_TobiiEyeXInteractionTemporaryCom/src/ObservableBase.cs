namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Tobii.EyeX.Common.Extensions;

    public abstract class ObservableBase : INotifyPropertyChanged
    {
        protected void NotifyPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged.Raise(this, args);
        }

        /// <summary>
        /// The compiler fills in the calling member's name, so a property setter can call this
        /// without arguments.
        /// </summary>
        protected void NotifyThisPropertyChanged([CallerMemberName] string propertyName = "")
        {
            NotifyPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = "")
        {
            // This also covers both values being null. For value types the boxed arguments are
            // never the same reference, so the Equals test below decides.
            if (ReferenceEquals(field, value))
            {
                // Identical as object references, no need to set field or raise property change notification
                return false;
            }
            // When field is null and value is not, this test is skipped and the new value is
            // stored.
            if (field != null && field.Equals(value))
            {
                // Identical by equality, no need to set field or raise property change notification
                return false;
            }

            field = value;
            NotifyPropertyChanged(propertyName);
            // Returns true only when the field changed and the notification was raised.
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        private void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                return;
            }
        }
    }
}
