/*
 * Wraps a raw-input mouse source and re-raises both its injected and its raw input through one
 * event, with this provider as sender. The raw-input registration follows the subscribers: adding
 * the first handler registers it and removing the last one unregisters it. The provider object
 * itself serves as the lock, so these changes do not interleave.
 */
using System;
using Tobii.Tech.NETCommon.Input.RawInput;

namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
    public class MouseLowLevelInputProvider : IMouseLowLevelInputProvider
    {
        private readonly MouseRawInputProvider _mouseRawInputProvider;
        private EventHandler<RawMouseInputDataEventArgs> _newInputHandler;

        public MouseLowLevelInputProvider()
        {
            _mouseRawInputProvider = new MouseRawInputProvider();
            // Injected and raw input go to the same forwarding handler.
            _mouseRawInputProvider.InjectedInputData += MouseRawInputProviderOnInputData;
            _mouseRawInputProvider.RawInputData += MouseRawInputProviderOnInputData;
        }

        public event EventHandler<RawMouseInputDataEventArgs> NewInput
        {
            add
            {
                lock (_mouseRawInputProvider)
                {
                    _newInputHandler += value;

                    if (!_mouseRawInputProvider.IsRegistered)
                    {
                        _mouseRawInputProvider.Register();
                    }
                }
            }
            remove
            {
                lock (_mouseRawInputProvider)
                {
                    _newInputHandler -= value;
                    if (_newInputHandler == null && _mouseRawInputProvider.IsRegistered)
                    {
                        _mouseRawInputProvider.Unregister();
                    }
                }
            }
        }

        private void MouseRawInputProviderOnInputData(object sender, RawMouseInputDataEventArgs rawMouseInputDataEventArgs)
        {
            _newInputHandler?.Invoke(this, rawMouseInputDataEventArgs);
        }
    }
}
