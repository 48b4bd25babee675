using System;
using System.ComponentModel.DataAnnotations;
using Tobii.EyeX.Troubleshoot.Localization;

namespace Tobii.EyeX.Troubleshoot.Validation
{
    /// <summary>
    /// An e-mail address: a local part, '@' and a domain with at least one dot. Null or empty passes (left to a
    /// required check).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class EmailValidatorAttribute : RegularExpressionAttribute, IValidationControl
    {
        public const string EmailValidationExpression = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

        public EmailValidatorAttribute()
            : base(EmailValidationExpression)
        {
            ErrorMessage = LanguageResources.CustomerSupport_ToolTip_ErrorFormatEmail;
        }

        public bool ValidateWhileDisabled { get; set; }
        public string GuardProperty { get; set; }
    }
}
