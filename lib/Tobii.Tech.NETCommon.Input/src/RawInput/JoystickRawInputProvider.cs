using System;

namespace Tobii.Tech.NETCommon.Input.RawInput
{
    /// <summary>
    /// Raw input from joysticks; raised once per report.
    /// </summary>
    public class JoystickRawInputProvider : RawInputProviderBase
    {
        public event EventHandler RawInputData = (s, e) => { };

        public JoystickRawInputProvider() : base(0x04)
        {
        }

        protected override void OnRawInput(RawInputRecord rawInput)
        {
            RawInputData(this, EventArgs.Empty);
        }
    }
}
