using System;

using Briteza.ElementDetection.Utils;

using Interop.UIAutomationClient;

namespace Briteza.ElementDetection.Models.UIAutomation.Patterns.ExpandCollapse
{
  public partial class ExpandCollapsePattern
  {
    /// <see cref="IExpandCollapsePattern" />
    public void Expand()
    {
      var pattern = SupportedPattern();

      NativeActionHelper.Invoke(() => pattern.Expand());
    }

    /// <see cref="IExpandCollapsePattern" />
    public void Collapse()
    {
      var pattern = SupportedPattern();

      NativeActionHelper.Invoke(() => pattern.Collapse());
    }

    private IUIAutomationExpandCollapsePattern SupportedPattern()
    {
      return NativePattern ?? throw new NotSupportedException("ExpandCollapsePattern is not supported by this control!");
    }
  }
}
