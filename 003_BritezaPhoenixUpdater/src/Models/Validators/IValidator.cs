namespace Briteza.Phoenix.Updater.Models.Validators
{
    /// <summary>
    /// Validator class for validating prerequisites of modules.
    /// </summary>
    internal interface IValidator
    {
        /// <summary>
        /// Determines if prerequisites are satisfied.
        /// </summary>
        bool IsValid { get; }
    }
}
