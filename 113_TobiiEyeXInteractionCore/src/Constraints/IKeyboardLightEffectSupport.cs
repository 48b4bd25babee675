/*
 * Declares a single yes-or-no check for keyboard light effect support.
 */
namespace Tobii.EyeX.Interaction.Core.Constraints
{
  public interface IKeyboardLightEffectSupport
  {
    bool Check();
  }
}
