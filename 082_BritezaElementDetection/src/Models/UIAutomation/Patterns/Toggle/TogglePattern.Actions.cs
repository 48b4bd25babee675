using System;

using Briteza.ElementDetection.Utils;

namespace Briteza.ElementDetection.Models.UIAutomation.Patterns.Toggle
{
  public partial class TogglePattern
  {
    /// <see cref="ITogglePattern" />
    public void Toggle()
    {
      var pattern = NativePattern;

      if (pattern == null)
        throw new NotSupportedException("TogglePattern is not supported by this control!");

      NativeActionHelper.Invoke(() => pattern.Toggle());
    }
  }
}
