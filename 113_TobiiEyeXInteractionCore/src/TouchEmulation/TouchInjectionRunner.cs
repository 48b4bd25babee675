using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.TouchEmulation
{
    /// <summary>
    /// Sets up touch injection for one contact, with or without the system's visual feedback.
    /// </summary>
    public sealed class TouchInjectionRunner : ITouchInjectionRunner
    {
        public TouchInjectionRunner(bool showFeedback)
        {
            new User32().InitializeTouchInjection(1, showFeedback
                ? User32Facade.TouchFeedback.TOUCH_FEEDBACK_DEFAULT
                : User32Facade.TouchFeedback.TOUCH_FEEDBACK_NONE);
        }

        public void Dispose()
        {
        }
    }
}
