using System;
using Tobii.Tech.NETCommon.Input.RawInput;

namespace Tobii.Tech.NETCommon.Input.Gamepad
{
    /// <summary>
    /// The gamepad read through raw input; the provider is registered while any device uses it.
    /// </summary>
    public class RawInputGamepadDevice : IGamepad
    {
        private readonly GamepadRawInputProvider _provider;

        public event EventHandler GamepadRawInput = (s, e) => { };

        public RawInputGamepadDevice(GamepadRawInputProvider provider)
        {
            _provider = provider;
        }

        public bool IsRegistered { get; private set; }

        public void Register()
        {
            if (IsRegistered)
            {
                return;
            }

            IsRegistered = true;
            _provider.RawInputData += OnRawInputData;
            if (!_provider.IsRegistered)
            {
                _provider.Register();
            }
        }

        public void Unregister()
        {
            if (!IsRegistered)
            {
                return;
            }

            IsRegistered = false;
            _provider.RawInputData -= OnRawInputData;
        }

        private void OnRawInputData(object sender, EventArgs e)
        {
            GamepadRawInput(this, e);
        }
    }
}
