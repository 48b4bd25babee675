namespace Tobii.Tech.NETCommon.Input.Injection
{
    /// <summary>
    /// Injects key events as if typed; they reach the hooks marked as injected.
    /// </summary>
    public interface IInputInjector
    {
        void InjectKeyboardAction(VirtualKey key, ButtonState state);

        void InjectInputDataSeries(InjectionDataSeries series);
    }
}
