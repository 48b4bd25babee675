namespace Tobii.EyeX.Interaction.Core.Constraints
{
  /// <summary>
  /// A class that always returns true when check is called
  /// </summary>
  public class AlwaysUseKeyboardLight : ICanUseKeyboardLight
  {
    /// <summary>
    /// Always reports keyboard lighting as usable, with no hardware check.
    /// </summary>
    public bool Check()
    {
      return true;
    }
  }
}
