using System;

namespace Tobii.Tech.NETCommon.Input.RawInput
{
    public class RawMouseInputDataEventArgs : EventArgs
    {
        public RawMouseInputDataEventArgs(RawInputRecord rawInput, string name)
        {
            RawInput = rawInput;
            Name = name;
        }

        public RawInputRecord RawInput { get; private set; }

        /// <summary>
        /// The device's name (its interface path); empty for injected input.
        /// </summary>
        public string Name { get; private set; }
    }
}
