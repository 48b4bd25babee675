namespace Tobii.Tech.NETCommon.Input.Injection
{
    /// <summary>
    /// One key press or release to inject.
    /// </summary>
    public class KeyboardInjectionData
    {
        public KeyboardInjectionData(VirtualKey key, ButtonState state)
        {
            Key = key;
            State = state;
        }

        public VirtualKey Key { get; private set; }

        public ButtonState State { get; private set; }
    }
}
