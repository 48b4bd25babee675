/*
 * A lighting behavior that is given a light manager, updated, then halted.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Strategies
{
    public interface IKeyboardLightStrategy
    {
        void Update();
        void Initialize(IKeyboardLightManager keyboardLightManager);
        void Halt();
    }
}
