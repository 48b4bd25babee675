/*
 * Groups the invoke, expand/collapse and toggle control patterns reachable from one automation
 * element, each exposed through its own interface.
 */
using Briteza.ElementDetection.Models.UIAutomation.Patterns.ExpandCollapse;
using Briteza.ElementDetection.Models.UIAutomation.Patterns.Invoke;
using Briteza.ElementDetection.Models.UIAutomation.Patterns.Toggle;

namespace Briteza.ElementDetection.Models.UIAutomation.Patterns
{
    public interface IAutomationElementPatterns
    {
        IInvokePattern InvokePattern { get; }

        IExpandCollapsePattern ExpandCollapsePattern { get; }

        ITogglePattern TogglePattern { get; }
    }
}
