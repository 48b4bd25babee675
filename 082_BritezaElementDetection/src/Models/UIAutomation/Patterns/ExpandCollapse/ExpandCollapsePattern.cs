/*
 * Reads an element's expand/collapse state as a nullable bool and runs Expand or Collapse through
 * NativeActionHelper.InvokeAsync with an optional timeout.
 */
using System;
using System.Threading.Tasks;

using Briteza.ElementDetection.Models.UIAutomation.Mapping;
using Briteza.ElementDetection.Utils;

using Interop.UIAutomationClient;

namespace Briteza.ElementDetection.Models.UIAutomation.Patterns.ExpandCollapse
{
  public partial class ExpandCollapsePattern : PatternBase<IUIAutomationExpandCollapsePattern>, IExpandCollapsePattern
  {
    public ExpandCollapsePattern(IUIAutomationElement nativeAutomationElement)
      : base(nativeAutomationElement)
    {
      // Setting Id makes the base NativePattern ask the element for the expand/collapse pattern.
      Id = (int) PatternIDs.ExpandCollapsePattern;
    }

    /// <see cref="IExpandCollapsePattern" />
    public bool? IsExpanded
    {
      get
      {
        // Each read of NativePattern queries the element again, so it is read once into a local
        // variable and that value is both checked and used.
        var pattern = NativePattern;

        if (pattern == null)
          throw new NotSupportedException("ExpandCollapsePattern is not supported by this control!");

        // If the native read fails, the Collapsed state passed here is used instead, so the
        // property then reports false.
        var expandCollapseState =
          NativeActionHelper.Invoke(() =>
            pattern.CurrentExpandCollapseState, ExpandCollapseState.ExpandCollapseState_Collapsed);

        // Expanded and PartiallyExpanded both map to true, Collapsed maps to false, and LeafNode
        // or any other state maps to null.
        switch (expandCollapseState)
        {
          case ExpandCollapseState.ExpandCollapseState_Collapsed: return false;
          case ExpandCollapseState.ExpandCollapseState_Expanded: return true;
          case ExpandCollapseState.ExpandCollapseState_PartiallyExpanded: return true;
          case ExpandCollapseState.ExpandCollapseState_LeafNode: return null;
          default: return null;
        }
      }
    }

    /// <see cref="IExpandCollapsePattern"/>
    public async Task ExpandAsync(TimeSpan? timeout)
    {
      await NativeActionHelper.InvokeAsync(Expand, timeout).ConfigureAwait(false);
    }

    /// <see cref="IExpandCollapsePattern"/>
    public async Task CollapseAsync(TimeSpan? timeout)
    {
      await NativeActionHelper.InvokeAsync(Collapse, timeout).ConfigureAwait(false);
    }
  }
}
