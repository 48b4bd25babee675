using System.ComponentModel;
using System.Runtime.CompilerServices;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Common
{
    /// <summary>
    /// Represents an object with notification change.
    /// </summary>
    /// <remarks>See http://msdn.microsoft.com/en-us/magazine/dd419663.aspx#id0090030. </remarks>
    public abstract class ObservableBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">
        /// Name of the property related with the notification event.
        /// </param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="args">
        /// A <see cref="System.ComponentModel.PropertyChangedEventArgs"/> that contains the event data.
        /// </param>
        protected void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged.Raise(this, args);
        }

        #region Support Methods

        /// <summary>
        /// It automatically notifies the property change with its name. This method uses the [CallerMemberName] attribute
        /// on the parameter.
        /// </summary>
        /// <param name="propertyName">It should not be used; It should not be used; the correct value is taken by using the [CallerMemberName] attribute on the parameter.</param>
        protected void NotifyThisPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // CallerMemberName fills in the name of the calling property, so callers inside a
            // property setter pass nothing.
            NotifyPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Updates the field with the input value and notifies that the property has been changed.
        /// The property name is found automatically with <seealso cref="CallerMemberNameAttribute"/> attribute.
        /// If the field value is not changed nothing happens
        /// </summary>
        /// <typeparam name="TValue">Type of the new value</typeparam>
        /// <param name="field">Reference to the old property value</param>
        /// <param name="value">The new Value to set</param>
        /// <param name="propertyName">It should not be used; It should not be used; the correct value is taken by using the [CallerMemberName] attribute on the parameter.</param>
        /// <returns>True if the value has changed</returns>
        protected bool SetProperty<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = "")
        {
            // Covers both null and the same instance. For value types the boxed copies never
            // match, so Equals below decides.
            if (ReferenceEquals(field, value)) return false;
            // A null field with a non-null value skips this check and counts as a change.
            if (field != null && field.Equals(value)) return false;

            // The field is assigned before notifying so that handlers read the new value.
            field = value;

            NotifyPropertyChanged(propertyName);

            // Callers can use the result to skip dependent work when nothing changed.
            return true;
        }

        /// <summary>
        /// Looks up a property name in this <see cref="ObservableBase"/> object.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <remarks>This method only works if DEBUG is defined. </remarks>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        private void VerifyPropertyName(string propertyName)
        {
            // Calls to this method are removed from builds without DEBUG.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            var propertyDescriptor = TypeDescriptor.GetProperties(this)[propertyName];
        }

        #endregion
    }
}
