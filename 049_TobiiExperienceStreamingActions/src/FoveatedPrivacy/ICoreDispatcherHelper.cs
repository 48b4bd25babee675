/*
 * Single-method hook that initializes a core dispatcher.
 */
namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    public interface ICoreDispatcherHelper
    {
        void InitializeCoreDispatcher();
    }
}
