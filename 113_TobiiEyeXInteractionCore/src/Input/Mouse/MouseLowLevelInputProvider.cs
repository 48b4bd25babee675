/*
 * Merges injected and raw mouse data from one raw input provider into a single NewInput event.
 * That provider is registered when the first handler is added and unregistered when the last one
 * is removed.
 */
using System;

using Tobii.Tech.NETCommon.Input.RawInput;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public class  MouseLowLevelInputProvider : IMouseLowLevelInputProvider
    {
        private readonly MouseRawInputProvider _mouseRawInputProvider;
        private EventHandler<RawMouseInputDataEventArgs> _newInputHandler;

        public MouseLowLevelInputProvider()
        {
            _mouseRawInputProvider = new MouseRawInputProvider();
            _mouseRawInputProvider.InjectedInputData += MouseRawInputProviderOnInputData; 
            _mouseRawInputProvider.RawInputData += MouseRawInputProviderOnInputData;

        }

        public event EventHandler<RawMouseInputDataEventArgs> NewInput
        {
            add
            {
                // Locking on the provider keeps each handler change and its register check
                // together across threads.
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
                    // Removing a handler that was never added leaves the list unchanged, so the
                    // provider stays registered while any handler remains.
                    if (_newInputHandler == null && _mouseRawInputProvider.IsRegistered)
                    {
                        _mouseRawInputProvider.Unregister();
                    }
                }
            }
        }


        private void MouseRawInputProviderOnInputData(object sender, RawMouseInputDataEventArgs rawMouseInputDataEventArgs)
        {
            // Both source events end here, and the sender is replaced by this provider.
            _newInputHandler?.Invoke(this, rawMouseInputDataEventArgs);
        }
    }
}
