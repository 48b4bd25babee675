using System;

namespace Tobii.Tech.NETCommon.Input.RawInput
{
    /// <summary>
    /// Raw mouse input, split into input from a device and injected input (no device handle).
    /// </summary>
    public class MouseRawInputProvider : RawInputProviderBase
    {
        public event EventHandler<RawMouseInputDataEventArgs> RawInputData = (s, e) => { };
        public event EventHandler<RawMouseInputDataEventArgs> InjectedInputData = (s, e) => { };

        public MouseRawInputProvider() : base(0x02)
        {
        }

        protected override void OnRawInput(RawInputRecord rawInput)
        {
            var args = new RawMouseInputDataEventArgs(rawInput, GetDeviceName(rawInput.Header.DeviceHandle));
            if (rawInput.Header.DeviceHandle == IntPtr.Zero)
            {
                InjectedInputData(this, args);
            }
            else
            {
                RawInputData(this, args);
            }
        }
    }
}
