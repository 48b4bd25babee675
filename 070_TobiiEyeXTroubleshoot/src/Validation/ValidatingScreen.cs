using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;

namespace Tobii.EyeX.Troubleshoot.Validation
{
    /// <summary>
    /// A screen whose properties are checked by their validation attributes, for the view's error display
    /// (IDataErrorInfo). A validator that names a guard property (IValidationControl) checks only while that bool
    /// property is true, unless it validates while disabled.
    /// </summary>
    public abstract class ValidatingScreen<TViewModel> : Screen, IDataErrorInfo
        where TViewModel : ValidatingScreen<TViewModel>
    {
        public string this[string columnName] => string.Join(Environment.NewLine, GetErrors(columnName));

        public string Error => string.Join(Environment.NewLine, typeof(TViewModel).GetProperties().SelectMany(p => GetErrors(p.Name)));

        /// <summary>
        /// Whether a property has an error; with a group, only the properties whose validators are guarded by that
        /// property count.
        /// </summary>
        protected bool HasErrorsByGroup(string group = null)
        {
            return typeof(TViewModel).GetProperties()
                .Where(p => group == null || p.GetCustomAttributes<ValidationAttribute>(true).OfType<IValidationControl>().Any(c => c.GuardProperty == group))
                .Any(p => GetErrors(p.Name).Any());
        }

        private IEnumerable<string> GetErrors(string propertyName)
        {
            var property = typeof(TViewModel).GetProperty(propertyName);
            if (property == null)
            {
                yield break;
            }

            foreach (var validator in property.GetCustomAttributes<ValidationAttribute>(true))
            {
                var control = validator as IValidationControl;
                if (control?.GuardProperty != null && !control.ValidateWhileDisabled && !(bool)typeof(TViewModel).GetProperty(control.GuardProperty).GetValue(this))
                {
                    continue;
                }

                var result = validator.GetValidationResult(property.GetValue(this), new ValidationContext(this) { MemberName = propertyName });
                if (result != ValidationResult.Success)
                {
                    yield return result.ErrorMessage;
                }
            }
        }
    }
}
