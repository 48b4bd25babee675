/*
 * Wrapper over a native UI Automation element that exposes its name, control type, bounds, state
 * flags and pattern accessors. It offers searches within a tree scope, either by a prepared
 * condition or by a list of control types, each with a Task form taking an optional timeout.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Interop.UIAutomationClient;
using Briteza.ElementDetection.Models.UIAutomation.Conditions;
using Briteza.ElementDetection.Models.UIAutomation.Mapping;
using Briteza.ElementDetection.Models.UIAutomation.Patterns;
using TreeScope = Briteza.ElementDetection.Models.UIAutomation.Mapping.TreeScope;

namespace Briteza.ElementDetection.Models.UIAutomation.Element
{
    public interface IAutomationElement
    {
        /// <summary>
        /// Raw COM element; AutomationClient.FindAll starts its tree walk from this value.
        /// </summary>
        IUIAutomationElement NativeAutomationElement { get; }

        string Name { get; }

        ControlType Type { get; }

        Rectangle Bounds { get; }

        bool IsEnabled { get; }

        bool IsAvailable { get; }

        bool IsOffscreen { get; }

        IAutomationElementPatterns Patterns { get; }

        IEnumerable<IAutomationElement> FindAll(TreeScope scope, ICondition condition);

        Task<IEnumerable<IAutomationElement>> FindAllAsync(TreeScope scope, System.TimeSpan? timeout, ICondition condition);

        IEnumerable<IAutomationElement>
                    FindAllControls(TreeScope scope, bool controlMustMatchAllGivenTypes, params ControlType[] controlTypes);

        Task<IEnumerable<IAutomationElement>> FindAllControlsAsync(TreeScope scope, bool controlMustMatchAllGivenTypes, System.TimeSpan? timeout,
            params ControlType[] controlTypes);
    }
}
