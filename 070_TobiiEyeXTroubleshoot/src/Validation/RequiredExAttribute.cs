/*
 * Adds required-field validation whose error message names the property by its DisplayName
 * attribute when one is present, or else by the context's display name. IsValid stores that name
 * in a field before handing the actual check to RequiredAttribute. FormatErrorMessage later reads
 * the field, so the message reflects the most recent validation run on this attribute instance.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Tobii.EyeX.Troubleshoot.Validation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class RequiredExAttribute : RequiredAttribute, IValidationControl
    {
        private string _displayName;
        
        public RequiredExAttribute() 
        {
            // The {0} placeholder is filled with the stored display name, not with the name passed
            // to FormatErrorMessage.
            ErrorMessage = "{0} is required";
        }

        public bool ValidateWhileDisabled { get; set; }
        public string GuardProperty { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var prop = validationContext.ObjectType.GetProperty(validationContext.MemberName);
            var names = prop.GetCustomAttributes(typeof(DisplayNameAttribute), true);
            if (names != null && names.Length > 0)
            {
                _displayName = (names[0] as DisplayNameAttribute).DisplayName;
            }
            else
            {
                _displayName = validationContext.DisplayName;
            }

            return base.IsValid(value, validationContext);
        }

        public override string FormatErrorMessage(string name)
        {
            return string.Format(ErrorMessageString, _displayName);
        }
    }
}
