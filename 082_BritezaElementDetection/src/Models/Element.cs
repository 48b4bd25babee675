using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Briteza.ElementDetection.Models.UIAutomation.Element;
using Briteza.ElementDetection.Models.UIAutomation.Mapping;

namespace Briteza.ElementDetection.Models
{
    /// <summary>
    /// This is a thin wrapper that delegates every property to the automation element; it holds no
    /// state of its own.
    /// </summary>
    public class Element : IElement
    {
        private readonly IAutomationElement _automationElement;

        public Element(IAutomationElement automationElement)
        {
            // The element never holds null, so the members below do not need null checks.
            _automationElement = automationElement ?? throw new ArgumentNullException(nameof(automationElement));
        }

        /// <summary>
        /// Gets the name of the element. Normally this value reflects the text that appears on the user interface.
        /// </summary>
        public string Name => _automationElement.Name;

        /// <summary>
        /// Gets the control type of the element as a <see cref="ControlType"/>.
        /// </summary>
        public ControlType Type => _automationElement.Type;

        /// <summary>
        /// Gets the coordinates of the rectangle that completely encloses the element relative to the SceenSpace.
        /// </summary>
        public Rectangle Bounds => _automationElement.Bounds;

        /// <summary>
        /// Gets a value that indicates whether the element is enabled.
        /// </summary>
        public bool IsEnabled => _automationElement.IsEnabled;

        /// <summary>
        /// Gets a value that indicates whether the element is available.
        /// </summary>
        public bool IsAvailable => _automationElement.IsAvailable;

        /// <summary>
        /// Gets a value that indicates whether the element is offscreen.
        /// </summary>
        public bool IsOffscreen => _automationElement.IsOffscreen;

        /// <summary>
        /// The wrapped native type system abstraction key element.
        /// </summary>
        public IAutomationElement NativeElement => _automationElement;

        public override string ToString()
        {
            // Each call reads Name, Type and Bounds through the wrapped element.
            return $"{Name} [{Type}, {Bounds}]";
        }

        /// <summary>
        /// Activates the current element, if this is possible.
        /// Currently supported:
        /// - Invoke pattern
        /// - Toggle pattern
        /// - Expand / Collapse (Dropdown) pattern
        /// </summary>
        public void Activate()
        {
            // Only the first supported pattern is used, in this order: invoke, then toggle, then
            // expand/collapse.
            if (_automationElement.Patterns.InvokePattern.IsSupported)
            {
                _automationElement.Patterns.InvokePattern.Invoke();
            }
            else if (_automationElement.Patterns.TogglePattern.IsSupported)
            {
                _automationElement.Patterns.TogglePattern.Toggle();
            }
            else if (_automationElement.Patterns.ExpandCollapsePattern.IsSupported)
            {
                // We have an expandable / collapsible UI element.
                if (_automationElement.Patterns.ExpandCollapsePattern.IsExpanded == true)
                {
                    // An expanded element is collapsed and a collapsed one is expanded. When
                    // IsExpanded is neither true nor false, nothing is done.
                    _automationElement.Patterns.ExpandCollapsePattern.Collapse();
                }
                else if (_automationElement.Patterns.ExpandCollapsePattern.IsExpanded == false)
                {
                    _automationElement.Patterns.ExpandCollapsePattern.Expand();
                }
            }
        }

        /// <summary>
        /// Finds all of the descendants, based on the given parameters.
        /// </summary>
        /// <param name="scope">The tree scope.</param>
        /// <param name="controlMustMatchAllGivenTypes">Describes the control selection behavior, if there are more than one types given.</param>
        /// <param name="types">The types to search for.</param>
        public IEnumerable<IElement> Find(TreeScope scope, bool controlMustMatchAllGivenTypes, params ControlType[] types)
        {
            var foundChildren = _automationElement.FindAllControls(scope, controlMustMatchAllGivenTypes, types);
            // A null result from the search becomes an empty sequence. The wrapping is lazy, so
            // new Element objects are created on every enumeration.
            return (foundChildren ?? Array.Empty<IAutomationElement>()).Select(element => new Element(element));
        }

        /// <summary>
        /// Finds all of the descendants, based on the given parameters asynchronously.
        /// </summary>
        /// <param name="scope">The tree scope.</param>
        /// <param name="controlMustMatchAllGivenTypes">Describes the control selection behavior, if there are more than one types given.</param>
        /// <param name="timeout">An optional timeout that defines the max. duration to stay in the retry-and-wait borders.</param>
        /// <param name="types">The types to search for.</param>
        public async Task<IEnumerable<IElement>> FindAsync(TreeScope scope, bool controlMustMatchAllGivenTypes, TimeSpan? timeout, params ControlType[] types)
        {
            // Any timeout handling is up to FindAllControlsAsync; this method only adds a null
            // guard and wraps the results.
            var foundChildren = await _automationElement.FindAllControlsAsync(scope, controlMustMatchAllGivenTypes, timeout, types).ConfigureAwait(false);
            return (foundChildren ?? Array.Empty<IAutomationElement>()).Select(element => new Element(element));
        }
    }
}
