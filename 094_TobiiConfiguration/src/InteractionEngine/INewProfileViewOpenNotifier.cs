/*
 * Tells the engine when the new-profile view opens and closes.
 */
namespace Tobii.Configuration.InteractionEngine
{
    public interface INewProfileViewOpenNotifier
    {
        void NotifyNewProfileViewOpened();

        void NotifyNewProfileViewClosed();
    }
}
