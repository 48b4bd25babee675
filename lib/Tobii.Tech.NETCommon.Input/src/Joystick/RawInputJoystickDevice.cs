using System;
using Tobii.Tech.NETCommon.Input.RawInput;

namespace Tobii.Tech.NETCommon.Input.Joystick
{
    /// <summary>
    /// The joystick read through raw input; the provider is registered while any device uses it.
    /// </summary>
    public class RawInputJoystickDevice : IJoystick
    {
        private readonly JoystickRawInputProvider _provider;

        public event EventHandler JoystickRawInput = (s, e) => { };

        public RawInputJoystickDevice(JoystickRawInputProvider provider)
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
            JoystickRawInput(this, e);
        }
    }
}
