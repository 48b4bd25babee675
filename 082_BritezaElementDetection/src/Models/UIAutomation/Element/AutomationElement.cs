/*
 * Wraps one native UI Automation element. Each property read goes through
 * NativeActionHelper.Invoke, and a failed read is turned into a fallback value (null name,
 * ControlType.Unknown, empty rectangle, false) instead of an exception. FindAll and
 * FindAllControls build a condition, run the native FindAll in the given scope, and wrap every
 * native result in a new AutomationElement. Their async versions pass the sync methods to
 * NativeActionHelper.InvokeAsync with an empty array as the fallback and an optional timeout. The
 * Patterns object is created once in the constructor and shares the same native element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Briteza.ElementDetection.Models.UIAutomation.Conditions;
using Briteza.ElementDetection.Models.UIAutomation.Mapping;
using Briteza.ElementDetection.Models.UIAutomation.Patterns;
using Briteza.ElementDetection.Utils;
using Briteza.ElementDetection.Utils.Extensions;

using Interop.UIAutomationClient;

using TreeScope = Briteza.ElementDetection.Models.UIAutomation.Mapping.TreeScope;

// ReSharper disable once CheckNamespace
namespace Briteza.ElementDetection.Models.UIAutomation.Element
{
  public class AutomationElement : IAutomationElement
  {
    #region CTor

    public AutomationElement(IUIAutomationElement nativeAutomationElement)
    {
      // Rejecting null here means every property and search can dereference the native element
      // without checking it.
      NativeAutomationElement = nativeAutomationElement ?? throw new System.ArgumentNullException(nameof(nativeAutomationElement));

      ///////////////////
      // do this in the CTor
      // the objects 'IInvokePattern', 'IExpandCollapsePattern'
      // have to hold this 'IUIAutomationElement' element
      // for invoking the pattern methods
      ///////////////////
      Patterns = new AutomationElementPatterns(nativeAutomationElement);
    }

    #endregion

    #region Properties (implement interface 'IAutomationElement')

    /// <see cref="IAutomationElement.NativeAutomationElement" />
    public IUIAutomationElement NativeAutomationElement { get; }
    
    /// <see cref="IAutomationElement.Name" />
    public string Name
    {
      get
      {
        try
        {
          return NativeActionHelper.Invoke(() =>
            NativeAutomationElement.CurrentName);
        }
        catch (Exception)
        {
          return null; // ignored
        }
      }
    }

    /// <see cref="IAutomationElement.Type" />
    public ControlType Type
    {
      get
      {
        try
        {
          // The native control type id is cast straight to the mapped ControlType enum; if the
          // read fails, the value is Unknown.
          return (ControlType)NativeActionHelper.Invoke(() =>
            NativeAutomationElement.CurrentControlType);
        }
        catch (Exception)
        {
          return ControlType.Unknown; // ignored
        }
      }
    }   

    /// <see cref="IAutomationElement.Bounds" />
    public System.Drawing.Rectangle Bounds
    {
      get
      {
        try
        {
          return NativeActionHelper.Invoke(() =>
            NativeAutomationElement.CurrentBoundingRectangle.FromNative());
        }
        catch (Exception)
        {
          // The default Rectangle is X=0, Y=0, Width=0, Height=0, so a failed read looks like an
          // element with no size.
          return default; // ignored
        }
      }
    }

    /// <see cref="IAutomationElement.IsEnabled"/>
    public bool IsEnabled
    {
      get
      {
        try
        {
          // The native flag is an integer, and only 1 counts as enabled; any other value, or a
          // failed read, gives false.
          return NativeActionHelper.Invoke(() =>
            NativeAutomationElement.CurrentIsEnabled == 1);
        }
        catch (Exception)
        {
          return false; // ignored
        }
      }
    }

    /// <see cref="IAutomationElement.IsAvailable"/>
    public bool IsAvailable
    {
      get
      {
        // The process id is read only as a probe and its value is discarded; any element whose
        // property read fails counts as unavailable.
        try
        {
          NativeActionHelper.Invoke(() =>
            NativeAutomationElement.GetCurrentPropertyValue((int)PropertyID.PropertyID_ProcessId));

          return true;
        }
        catch
        {
          return false;
        }
      }
    }

    /// <see cref="IAutomationElement.IsOffscreen"/>
    public bool IsOffscreen
    {
      get
      {
        try
        {
          // The boxed property value is cast to bool; a read failure or a value that is not a bool
          // is caught and reported as not offscreen.
          return NativeActionHelper.Invoke(() => 
            (bool)NativeAutomationElement.GetCurrentPropertyValue((int) PropertyID.PropertyID_IsOffscreen));
        }
        catch
        {
          return false;
        }
      }
    }


    /// <see cref="IAutomationElement.Patterns"/>
    public IAutomationElementPatterns Patterns { get; }

    #endregion

    #region overrides

    /// <see cref="System.Object.ToString" />
    public override string ToString()
    {
      // Each of the three properties makes its own native read, and failures show up as an empty
      // name, Unknown and a zero rectangle rather than throwing.
      return $"{Name} [{Type}, {Bounds}]";
    }

    #endregion

    /// <see cref="IAutomationElement.FindAll"/>
    public IEnumerable<IAutomationElement> FindAll(TreeScope scope, ICondition condition = null)
    {
      // With no condition, the True condition matches every element in the scope.
      if (condition == null) // if no condition is set, use always true condition (=return all results)
        condition = Conditions.Conditions.True();

      var elements = NativeActionHelper.Invoke(() =>
      {
        var array = NativeAutomationElement.FindAll(scope.ToNative(), condition.NativeCondition);

        // A null native array stays null here and becomes an empty result in the return below.
        return array?.FromNative();
      });

      // The Select is deferred, so the wrappers are created on enumeration, and each pass over the
      // result creates new ones.
      return elements?.Select(element => (IAutomationElement) new AutomationElement(element)) ?? Array.Empty<IAutomationElement>();
    }

    /// <see cref="IAutomationElement.FindAllAsync"/>
    public async Task<IEnumerable<IAutomationElement>> FindAllAsync(
      TreeScope scope, TimeSpan? timeout = null, ICondition condition = null)
    {
      // The empty array is the fallback value given to InvokeAsync, together with the optional
      // timeout.
      return await NativeActionHelper.InvokeAsync(
        () => FindAll(scope, condition), Array.Empty<IAutomationElement>(), timeout).ConfigureAwait(false);
    }

    /// <see cref="IAutomationElement.FindAllControls" />
    public IEnumerable<IAutomationElement> FindAllControls(TreeScope scope, bool controlMustMatchAllGivenTypes, params ControlType[] controlTypes)
    {
      // When the flag is true, the condition combines the control types with All; when it is
      // false, with Any.
      var condition = controlMustMatchAllGivenTypes 
        ? Conditions.Conditions.All(controlTypes)
        : Conditions.Conditions.Any(controlTypes);

      var elements = NativeActionHelper.Invoke(() =>
      {
        var array = NativeAutomationElement.FindAll(scope.ToNative(), condition.NativeCondition);

        return array?.FromNative();
      });

      return elements?.Select(element => (IAutomationElement) new AutomationElement(element)) 
             ?? Array.Empty<IAutomationElement>();
    }

    /// <see cref="IAutomationElement.FindAllControlsAsync" />
    public async Task<IEnumerable<IAutomationElement>> FindAllControlsAsync(
      TreeScope scope, bool controlMustMatchAllGivenTypes, TimeSpan? timeout = null, params ControlType[] controlTypes)
    {
      return await NativeActionHelper.InvokeAsync(
        () => FindAllControls(scope, controlMustMatchAllGivenTypes, controlTypes),
        Array.Empty<IAutomationElement>(), timeout).ConfigureAwait(false);
    }
  }
}
