/*
 * Writes a new value into a view model's backing field and raises Caliburn.Micro change
 * notification only when the value really differs.
 */
using System.Runtime.CompilerServices;
using Caliburn.Micro;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class CaliburnScreenExtensions
    {
        public static bool SetProperty<TValue>(this PropertyChangedBase viewModel, ref TValue field, TValue value, [CallerMemberName]string propertyName = "")
        {
            if (ReferenceEquals(field, value)) return false;
            // A null field with a non-null value skips this check and is assigned.
            if (field != null && field.Equals(value)) return false;

            field = value;
            viewModel.NotifyOfPropertyChange(propertyName);

            return true;
        }
    }
}
