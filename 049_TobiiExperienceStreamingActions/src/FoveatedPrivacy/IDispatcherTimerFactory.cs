/*
 * Creates dispatcher timer instances behind the timer interface.
 */
namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    public interface IDispatcherTimerFactory
    {
        IDispatcherTimer CreateTimer();
    }
}
