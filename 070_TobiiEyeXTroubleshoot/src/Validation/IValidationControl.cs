/*
 * Settings a validated control exposes: a guard property name and a flag for validating while
 * disabled.
 */
namespace Tobii.EyeX.Troubleshoot.Validation
{
    public interface IValidationControl
    {
        bool ValidateWhileDisabled { get; set; }
        string GuardProperty { get; set; }
    }
}
