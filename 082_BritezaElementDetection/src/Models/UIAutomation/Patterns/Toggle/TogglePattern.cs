/*
 * Reads an element's toggle state as a nullable bool and runs Toggle through
 * NativeActionHelper.InvokeAsync with an optional timeout.
 */
using System;
using System.Threading.Tasks;

using Briteza.ElementDetection.Models.UIAutomation.Mapping;
using Briteza.ElementDetection.Utils;

using Interop.UIAutomationClient;

namespace Briteza.ElementDetection.Models.UIAutomation.Patterns.Toggle
{
  public partial class TogglePattern : PatternBase<IUIAutomationTogglePattern>, ITogglePattern
  {
    public TogglePattern(IUIAutomationElement nativeAutomationElement)
      : base(nativeAutomationElement)
    {
      // Setting Id makes the base NativePattern ask the element for the toggle pattern.
      Id = (int) PatternIDs.TogglePattern;
    }

    /// <see cref="ITogglePattern"/>
    public bool? IsToggled
    {
      get
      {
        var pattern = NativePattern;

        if (pattern == null)
          throw new NotSupportedException("TogglePattern is not supported by this control!");

        // If the native read fails, the Off state passed here is used instead, so the property
        // then reports false.
        var toggleState =
          NativeActionHelper.Invoke(() =>
            pattern.CurrentToggleState, ToggleState.ToggleState_Off);

        // On maps to true, Off maps to false, and Indeterminate or any other state maps to null.
        switch (toggleState)
        {
          case ToggleState.ToggleState_Off: return false;
          case ToggleState.ToggleState_On: return true;
          case ToggleState.ToggleState_Indeterminate: return null;
          default: return null;
        }
      }
    }

    /// <see cref="ITogglePattern"/>
    public async Task ToggleAsync(TimeSpan? timeout)
    {
      await NativeActionHelper.InvokeAsync(Toggle, timeout).ConfigureAwait(false);
    }
  }
}
