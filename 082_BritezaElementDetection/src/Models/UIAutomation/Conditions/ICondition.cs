/*
 * Wraps a native UI Automation condition used to filter element searches.
 */
using Interop.UIAutomationClient;

namespace Briteza.ElementDetection.Models.UIAutomation.Conditions
{
    public interface ICondition
    {
        IUIAutomationCondition NativeCondition { get; }
    }
}
