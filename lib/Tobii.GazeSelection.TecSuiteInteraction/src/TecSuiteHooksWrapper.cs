namespace Tobii.GazeSelection.TecSuiteInteraction
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Tobii.GazeSelection.Common.LowLevelHooks;
    using ZalreRia.SharedComponents.Utilities;
    using ZalreRia.SharedComponents.Utilities.Keyboard;
    using ZalreRia.SharedComponents.Utilities.Mouse;

    /// <summary>
    /// The hooks wrapper over the program's own low-level mouse and keyboard hooks. The typing
    /// controller is optional.
    /// </summary>
    public class TecSuiteHooksWrapper : ILowLevelHooksWrapper
    {
        private readonly Dictionary<Tuple<Key, KeyMessage>, List<EventHandler<LowLevelKeyboardEventArgs>>> _keyEventHandlers =
            new Dictionary<Tuple<Key, KeyMessage>, List<EventHandler<LowLevelKeyboardEventArgs>>>();

        private bool _hookNotificationsEnabled = true;

        public TecSuiteHooksWrapper(LowLevelMouseHook lowLevelMouseHook, LowLevelKeyboardHook lowLevelKeyboardHook,
                                    MouseMovementController mouseMovementController, KeyboardTypingController keyboardTypingController)
        {
            lowLevelMouseHook.MouseMoved += (sender, args) =>
            {
                if (_hookNotificationsEnabled)
                {
                    MouseMoved?.Invoke(sender, args);
                }
            };
            mouseMovementController.MouseMovementChanged += (sender, args) =>
            {
                if (_hookNotificationsEnabled)
                {
                    MouseOverrideActiveChanged?.Invoke(sender, args);
                }
            };
            lowLevelKeyboardHook.KeyboardKeyPressed += OnKeyboardKeyPressed;
        }

        public event EventHandler<LowLevelMouseEventArgs> MouseMoved;

        public event EventHandler<MouseMovementEventArgs> MouseOverrideActiveChanged;

        public void EnableHookNotifications(bool enable)
        {
            _hookNotificationsEnabled = enable;
        }

        public void RegisterKeyEventHandler(Key key, KeyMessage keyMessage, EventHandler<LowLevelKeyboardEventArgs> eventHandler)
        {
            var lookupKey = Tuple.Create(key, keyMessage);
            lock (_keyEventHandlers)
            {
                List<EventHandler<LowLevelKeyboardEventArgs>> handlers;
                if (!_keyEventHandlers.TryGetValue(lookupKey, out handlers))
                {
                    _keyEventHandlers[lookupKey] = handlers = new List<EventHandler<LowLevelKeyboardEventArgs>>();
                }

                handlers.Add(eventHandler);
            }
        }

        public void UnregisterKeyEventHandler(Key key, KeyMessage keyMessage, EventHandler<LowLevelKeyboardEventArgs> eventHandler)
        {
            var lookupKey = Tuple.Create(key, keyMessage);
            lock (_keyEventHandlers)
            {
                List<EventHandler<LowLevelKeyboardEventArgs>> handlers;
                if (_keyEventHandlers.TryGetValue(lookupKey, out handlers) && handlers.Remove(eventHandler) && handlers.Count == 0)
                {
                    _keyEventHandlers.Remove(lookupKey);
                }
            }
        }

        private void OnKeyboardKeyPressed(object sender, LowLevelKeyboardEventArgs args)
        {
            if (!_hookNotificationsEnabled)
            {
                return;
            }

            EventHandler<LowLevelKeyboardEventArgs>[] handlers;
            lock (_keyEventHandlers)
            {
                List<EventHandler<LowLevelKeyboardEventArgs>> registered;
                if (!_keyEventHandlers.TryGetValue(Tuple.Create(args.Key, args.KeyMessage), out registered))
                {
                    return;
                }

                handlers = registered.ToArray();
            }

            foreach (var handler in handlers)
            {
                handler(this, args);
            }
        }
    }
}
