/*
 * Hands out ITimer instances to code that needs its own timer.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public interface ITimerFactory
    {
        ITimer CreateTimer();
    }
}
