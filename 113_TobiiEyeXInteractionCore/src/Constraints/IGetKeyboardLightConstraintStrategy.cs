/*
 * Answers whether the keyboard light may be used under the current constraints.
 */
namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public interface IGetKeyboardLightConstraintStrategy
    {
        bool CanUseKeyboardLight();
    }
}
