/*
 * Implements ILowLevelHooksWrapper on top of Eye Assist input events rather than on hooks of its
 * own. The constructor subscribes to every IEyeAssistInputEvents event and re-raises each one,
 * converted to low-level event args, but only while hook notifications are enabled. Each key press
 * is fanned out three ways: to activity listeners, to handlers registered for that exact key and
 * key message, and to the public KeyboardKeyPressed event. The click consume members keep nothing.
 */
namespace Tobii.GazeSelection.EyeAssistInteraction.LowLevelHooks
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Tobii.GazeSelection.Common.LowLevelHooks;
    using ZalreRia.EyeAssist.Client.InteractionFrameworkClient;
    using ZalreRia.EyeAssist.Client.Settings;
    using ZalreRia.SharedComponents.Extensions;
    using ZalreRia.SharedComponents.Utilities;
    using ZalreRia.SharedComponents.Utilities.Keyboard;
    using ZalreRia.SharedComponents.Utilities.Mouse;

    public class EyeAssistHooksWrapper : ILowLevelHooksWrapper
    {
        /// <summary>
        /// Maps a key plus key message to the handlers registered for it; an entry is removed once
        /// its list becomes empty, so a key in the dictionary always has at least one handler.
        /// </summary>
        private readonly Dictionary<Tuple<Key, KeyMessage>, List<EventHandler<LowLevelKeyboardEventArgs>>> _registerdedKeyEvents
            = new Dictionary<Tuple<Key, KeyMessage>, List<EventHandler<LowLevelKeyboardEventArgs>>>();

        private readonly IList<EventHandler<LowLevelKeyboardEventArgs>> _registeredKeyboardActivityListeners = new List<EventHandler<LowLevelKeyboardEventArgs>>();

        private readonly object _keyboardKeyPressedLock = new object();

        /// <summary>
        /// Starts true; EnableHookNotifications(false) silences every re-raised event without
        /// unsubscribing from the source.
        /// </summary>
        private bool _hookNotificationsEnabled = true;

        public EyeAssistHooksWrapper(IEyeAssistInputEvents serviceEvents)
        {
            serviceEvents.MouseMoved += (sender, args) =>
            {
                if (_hookNotificationsEnabled)
                {
                    MouseMoved.Raise(sender, args.ConvertToLowLevelArgs());
                }
            };
            serviceEvents.MouseClicked += (sender, args) =>
            {
                if (_hookNotificationsEnabled)
                {
                    // Only left-button down and up are forwarded; other click event types are
                    // dropped.
                    if (args.EventType == MouseEvent.LeftDown)
                    {
                        MouseDown.Raise(sender, args.ConvertToLowLevelArgs());
                    }
                    else if (args.EventType == MouseEvent.LeftUp)
                    {
                        MouseUp.Raise(sender, args.ConvertToLowLevelArgs());
                    }
                }
            };
            serviceEvents.MouseOverrideActiveChanged += (sender, args) =>
            {
                if (_hookNotificationsEnabled)
                {
                    MouseOverrideActiveChanged.Raise(sender, new MouseMovementEventArgs(args.IsMoving));
                }
            };
            serviceEvents.KeyboardOverrideActiveChanged += (sender, args) =>
            {
                if (_hookNotificationsEnabled)
                {
                    KeyboardOverrideActiveChanged.Raise(sender, new KeyboardTypingEventArgs(args.IsTyping));
                }
            };
            serviceEvents.KeyboardKeyPressed += (sender, args) =>
            {
                // The lock makes each key press finish its whole dispatch before the next press is
                // handled.
                lock (_keyboardKeyPressedLock)
                {
                    if (_hookNotificationsEnabled)
                    {
                        var convertedEventArgs = args.ConvertToLowLevelArgs();

                        // Activity listeners see every key press first, before the key-specific
                        // handlers and the public event.
                        foreach (var eventHandler in _registeredKeyboardActivityListeners)
                        {
                            // Listeners and key-specific handlers get this wrapper as sender,
                            // while KeyboardKeyPressed below passes on the source's sender.
                            eventHandler.Raise(this, convertedEventArgs);
                        }

                        var lookupKey = new Tuple<Key, KeyMessage>(convertedEventArgs.Key, convertedEventArgs.KeyMessage);
                        // A press reaches only the handlers registered for the same key and key
                        // message pair taken from the converted args.
                        if (_registerdedKeyEvents.ContainsKey(lookupKey))
                        {
                            foreach (var eventHandler in _registerdedKeyEvents[lookupKey])
                            {
                                eventHandler.Raise(this, convertedEventArgs);
                            }
                        }

                        KeyboardKeyPressed.Raise(sender, convertedEventArgs);
                    }
                }
            };
        }

        public event EventHandler<LowLevelMouseEventArgs> MouseMoved;
        public event EventHandler<LowLevelMouseEventArgs> MouseDown;
        public event EventHandler<LowLevelMouseEventArgs> MouseUp;
        public event EventHandler<MouseMovementEventArgs> MouseOverrideActiveChanged;
        public event EventHandler<KeyboardTypingEventArgs> KeyboardOverrideActiveChanged;
        public event EventHandler<LowLevelKeyboardEventArgs> KeyboardKeyPressed;

        public void EnableHookNotifications(bool enable)
        {
            _hookNotificationsEnabled = enable;
        }

        /// <summary>
        /// shouldCallNextHook has no effect here; the call is forwarded to the three-argument
        /// overload.
        /// </summary>
        public void RegisterKeyEventHandler(Key key, KeyMessage keyMessage, bool shouldCallNextHook, EventHandler<LowLevelKeyboardEventArgs> eventHandler)
        {
            RegisterKeyEventHandler(key, keyMessage, eventHandler);
        }

        public void RegisterKeyEventHandler(Key key, KeyMessage keyMessage, EventHandler<LowLevelKeyboardEventArgs> eventHandler)
        {
            Tuple<Key, KeyMessage> lookupKey = new Tuple<Key, KeyMessage>(key, keyMessage);
            // Registering the same handler twice for one pair adds it twice, so it then runs twice
            // per press.
            if (_registerdedKeyEvents.ContainsKey(lookupKey))
            {
                _registerdedKeyEvents[lookupKey].Add(eventHandler);
            }
            else
            {
                _registerdedKeyEvents.Add(lookupKey, new List<EventHandler<LowLevelKeyboardEventArgs>> { eventHandler });
            }
        }

        public void UnregisterKeyEventHandler(Key key, KeyMessage keyMessage, EventHandler<LowLevelKeyboardEventArgs> eventHandler)
        {
            Tuple<Key, KeyMessage> lookupKey = new Tuple<Key, KeyMessage>(key, keyMessage);
            if (!_registerdedKeyEvents.ContainsKey(lookupKey))
            {
                return;
            }

            _registerdedKeyEvents[lookupKey].Remove(eventHandler);
            // Remove drops one occurrence; the dictionary entry is deleted only when no handlers
            // remain for the pair.
            if (_registerdedKeyEvents[lookupKey].Count == 0)
            {
                _registerdedKeyEvents.Remove(lookupKey);
            }
        }

        public void RegisterKeyboardActivityEventHandler(EventHandler<LowLevelKeyboardEventArgs> eventHandler)
        {
            _registeredKeyboardActivityListeners.Add(eventHandler);
        }

        public void UnregisterKeyboardActivityEventHandler(EventHandler<LowLevelKeyboardEventArgs> eventHandler)
        {
            // Removing a handler that was never registered does nothing.
            if (_registeredKeyboardActivityListeners.Contains(eventHandler))
            {
                _registeredKeyboardActivityListeners.Remove(eventHandler);
            }
        }

        /// <summary>
        /// The curator passed here is not stored, so it is never consulted.
        /// </summary>
        public void RegisterClickConsumeCurator(IMouseHookClickConsumeCurator clickConsumer)
        {
            // Click consumption not supported in Eye Assist mode.
            return;
        }

        public void UnregisterClickConsumeCurator(IMouseHookClickConsumeCurator clickConsumer)
        {
            // Click consumption not supported in Eye Assist mode.
            return;
        }

        public void UnregisterClickConsumer(object requestSource)
        {
            // Click consumption not supported in Eye Assist mode.
            return;
        }
    }
}
