using System;

using Briteza.ElementDetection.Utils;

namespace Briteza.ElementDetection.Models.UIAutomation.Patterns.Invoke
{
  public partial class InvokePattern
  {
    /// <see cref="IInvokePattern" />
    public void Invoke()
    {
      var pattern = NativePattern;

      if (pattern == null)
        throw new NotSupportedException("InvokePattern is not supported by this control!");

      NativeActionHelper.Invoke(() => pattern.Invoke());
    }
  }
}
