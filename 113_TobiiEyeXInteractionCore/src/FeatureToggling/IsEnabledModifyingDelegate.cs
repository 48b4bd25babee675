using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Core.FeatureToggling
{
    /// <summary>
    /// This delegate lets you modify if a feature is enable.
    /// 
    /// NOTE: Implementation of this delegate should ALWAYS return the same result if given the same input.
    ///       The reason is that FeatureToggler constantly checks for newly enabled features and disables newly-no-longer-enabled-features and calling this delegate is part of that.
    ///       A delegate implementation that does not return the same result for the same input can potentially cause Application Freeze.
    ///       E.g., reading app settings (e.g. app.config) or Settings state variables (StateVariableSettingsValueProvider ) is often done in implementations but are still fine since said value does not change.
    /// </summary>
    public delegate bool IsEnabledModifyingDelegate(IUserSettings userSettings, bool calculatedIsEnabled);
}
