/*
 * Two-state switch mapped by AutomationClient to IUIAutomation6's ConnectionRecoveryBehavior
 * setting.
 */
namespace Briteza.ElementDetection.Models.UIAutomation.Mapping
{
    public enum ConnectionRecoveryBehaviorOptions
    {
        Disabled,
        Enabled
    }
}
