/*
 * Validates a property with a regular expression that accepts only digit strings, using a
 * localized error message, and carries the two IValidationControl settings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Tobii.EyeX.Troubleshoot.Localization;

namespace Tobii.EyeX.Troubleshoot.Validation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class TicketIdValidator : RegularExpressionAttribute, IValidationControl
    {
        /// <summary>
        /// The pattern is anchored at both ends and needs at least one ASCII digit: "12345" passes,
        /// but "12a" and "-1" fail.
        /// </summary>
        public const string TicketIdValidationExpression = @"^[0-9]+$";

        public TicketIdValidator()
            : base(TicketIdValidationExpression)
        {
            this.ErrorMessage = LanguageResources.CustomerSupport_ToolTip_ErrorFormatTicketId;
        }

        public bool ValidateWhileDisabled { get; set; }
        public string GuardProperty { get; set; }
    }
}
