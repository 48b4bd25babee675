/*
 * Subclass constructors set Id. NativePattern then asks the element for that pattern on every read
 * and casts the result to T, so an unsupported or mismatched pattern gives null. IsSupported is
 * true only when that lookup returns non-null.
 */
using Briteza.ElementDetection.Utils;

using Interop.UIAutomationClient;

// ReSharper disable once CheckNamespace
namespace Briteza.ElementDetection.Models.UIAutomation.Patterns
{
  public class PatternBase<T> : IPattern
    where T : class
  {
    #region CTor

    protected PatternBase(IUIAutomationElement nativeAutomationElement)
    {
      NativeAutomationElement = nativeAutomationElement ?? throw new System.ArgumentNullException(nameof(nativeAutomationElement));
    }

    #endregion

    #region Properties (implement interface 'IPattern')    

    /// <see cref="IPattern" />
    public int Id { get; protected set; }

    /// <see cref="IPattern" />
    public T NativePattern =>
      NativeActionHelper.Invoke(() =>
        NativeAutomationElement.GetCurrentPattern(Id) as T);

    /// <summary>
    /// Through IPattern the same live lookup is exposed as an untyped object.
    /// </summary>
    object IPattern.NativePattern => NativePattern;

    /// <see cref="IPattern" />
    public bool IsSupported => NativePattern != null;

    #endregion //Properties

    #region Properties (protected)

    protected IUIAutomationElement NativeAutomationElement { get; }

    #endregion
  }
}
