/*
 * Gives one native element lazy access to its invoke, expand/collapse and toggle pattern wrappers.
 * Each wrapper is created on its first read and kept in a field, so later reads return the same
 * object, and each wrapper queries the native pattern from the shared element.
 */
using Briteza.ElementDetection.Models.UIAutomation.Patterns.ExpandCollapse;
using Briteza.ElementDetection.Models.UIAutomation.Patterns.Invoke;
using Briteza.ElementDetection.Models.UIAutomation.Patterns.Toggle;

using Interop.UIAutomationClient;

// ReSharper disable once CheckNamespace
namespace Briteza.ElementDetection.Models.UIAutomation.Patterns
{
  public class AutomationElementPatterns : IAutomationElementPatterns
  {
    #region Fields (private)

    private readonly IUIAutomationElement _nativeAutomationElement;

    /// <summary>
    /// These stay null until the matching property is first read.
    /// </summary>
    private IInvokePattern _invokePattern;
    private IExpandCollapsePattern _expandCollapsePattern;
    private ITogglePattern _togglePattern;

    #endregion //Fields

    #region CTor

    public AutomationElementPatterns(IUIAutomationElement nativeAutomationElement)
    {
      _nativeAutomationElement = nativeAutomationElement ?? throw new System.ArgumentNullException(nameof(nativeAutomationElement));
    }

    #endregion

    /// <see cref="IAutomationElementPatterns"/>
    public IInvokePattern InvokePattern =>
      _invokePattern ?? (_invokePattern =
        new InvokePattern(_nativeAutomationElement));

    /// <see cref="IAutomationElementPatterns" />
    public IExpandCollapsePattern ExpandCollapsePattern =>
      _expandCollapsePattern ?? (_expandCollapsePattern =
        new ExpandCollapsePattern(_nativeAutomationElement));

    /// <see cref="IAutomationElementPatterns" />
    public ITogglePattern TogglePattern =>
      _togglePattern ?? (_togglePattern =
        new TogglePattern(_nativeAutomationElement));
  }
}
