/*
 * Assigns a backing field and raises a Caliburn property-change notification only when the new
 * value differs, both by reference and by Equals. It returns true when a change was made.
 */
using System.Runtime.CompilerServices;
using Caliburn.Micro;

namespace Tobii.EyeX.Interaction.Foundation.Extensions
{
    public static class CaliburnScreenExtensions
    {
        public static bool SetProperty<TValue>(this PropertyChangedBase viewModel, ref TValue field,
            TValue value, [CallerMemberName] string propertyName = "")
        {
            if (ReferenceEquals(field, value))
                return false;

            // Reached only when the references differ, so a null field with a non-null value falls
            // through to the assignment.
            if (field != null && field.Equals(value))
                return false;

            field = value;
            viewModel.NotifyOfPropertyChange(propertyName);
            return true;
        }
    }
}
