using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Configuration.Common.Utils
{
    /// <summary>
    ///     Provides generic notification handling for a class.
    /// </summary>
    [Serializable]
    public class PropertyChangedBase : DisposableBase, INotifyPropertyChanged
    {
        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Set the field with a value, returning if the value changed.
        /// </summary>
        protected bool Set<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = "")
        {
            // Catches the same instance and both-null. Boxed value types never share a reference,
            // so they go on to Equals.
            if (ReferenceEquals(field, value))
            {
                return false;
            }

            // A null field with a non-null value falls through and is assigned.
            if (field != null && field.Equals(value))
            {
                return false;
            }

            field = value;
            // Subscribers run synchronously on the calling thread before true is returned.
            NotifyPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        ///     Get the name of the property.
        /// </summary>
        protected static string GetPropertyName<TProperty>(Expression<Func<TProperty>> property)
        {
            // A Convert node wraps the member when its type differs from TProperty. Only the () =>
            // Property form is accepted; any other body throws on the cast.
            var body = property.Body as MemberExpression ??
                       (MemberExpression) ((UnaryExpression) property.Body).Operand;
            return body.Member.Name;
        }

        /// <summary>
        ///     Notify subscribers of the property change.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///     Notify subscribers of the property change.
        /// </summary>
        protected void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            NotifyPropertyChanged(GetPropertyName(property));
        }

        /// <summary>
        ///     Called when disposing of the class.
        /// </summary>
        protected override void Dispose(bool disposeManaged)
        {
        }
    }
}
