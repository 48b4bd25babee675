using System;

namespace Tobii.Tech.NETCommon.Input.RawInput
{
    /// <summary>
    /// Raw input from gamepads; raised once per report.
    /// </summary>
    public class GamepadRawInputProvider : RawInputProviderBase
    {
        public event EventHandler RawInputData = (s, e) => { };

        public GamepadRawInputProvider() : base(0x05)
        {
        }

        protected override void OnRawInput(RawInputRecord rawInput)
        {
            RawInputData(this, EventArgs.Empty);
        }
    }
}
