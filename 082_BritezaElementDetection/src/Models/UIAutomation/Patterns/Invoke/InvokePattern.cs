/*
 * Runs the element's Invoke action through NativeActionHelper.InvokeAsync with an optional
 * timeout, using the invoke pattern that the base class looks up by Id.
 */
using System;
using System.Threading.Tasks;

using Briteza.ElementDetection.Models.UIAutomation.Mapping;
using Briteza.ElementDetection.Utils;

using Interop.UIAutomationClient;

namespace Briteza.ElementDetection.Models.UIAutomation.Patterns.Invoke
{
  public partial class InvokePattern : PatternBase<IUIAutomationInvokePattern>, IInvokePattern
  {
    public InvokePattern(IUIAutomationElement nativeAutomationElement)
      : base(nativeAutomationElement)
    {
      Id = (int) PatternIDs.InvokePattern;
    }

    /// <see cref="IInvokePattern" />
    public async Task InvokeAsync(TimeSpan? timeout)
    {
      await NativeActionHelper.InvokeAsync(Invoke, timeout).ConfigureAwait(false);
    }
  }
}
