using Interop.UIAutomationClient;

// ReSharper disable once CheckNamespace
namespace Briteza.ElementDetection.Models.UIAutomation.Conditions
{
  /// <summary>
  /// Holds a non-null native condition for passing to native FindAll calls.
  /// </summary>
  public class Condition : ICondition
  {
    #region CTor

    public Condition(IUIAutomationCondition nativeCondition)
    {
      NativeCondition = nativeCondition ?? throw new System.ArgumentNullException(nameof(nativeCondition));
    }

    #endregion

    #region Properties

    /// <summary>
    /// retrieve the 'NativeCondition' instance of the native 'UIAutomationClient.IUIAutomationCondition'
    /// </summary>
    public IUIAutomationCondition NativeCondition { get; }

    #endregion
  }
}
