/*
 * Supplies a new ThreadingTimer each time a timer is requested.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public class ThreadingTimerFactory : ITimerFactory
    {
        public ITimer CreateTimer()
        {
            return new ThreadingTimer();
        }
    }
}
