/*
 * Turns keyboard input history into action events. Configurable shortcuts are read from the state
 * manager under "keybindings.*" paths. Each one is passed to a bind method that builds input
 * triggers, stores the bindings in _keyBindings (public actions) or _internalKeyBindings (internal
 * actions), and registers the key with the acquisition profile. Fixed internal shortcuts are added
 * once at construction, plus extra ones when debug flags are set, while any change under
 * "keybindings" rebuilds the configurable ones. CheckInput is fed input history, updates every
 * distinct trigger, and raises an event for each binding whose trigger fired. A single lock keeps
 * rebuilding and checking from running at the same time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Acquisition;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.Server.Common;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// Exported through MEF as IKeyboardInputHandler, with the state manager and acquisition
    /// profile supplied by the importing constructor.
    /// </summary>
    [Export(typeof(IKeyboardInputHandler))]
    public class KeyboardInputHandler : IKeyboardInputHandler
    {
        private const string AggregateKeyStatePath = "aggregateKey";

        /// <summary>
        /// Raised from CheckInput while _lock is held, possibly several times in one call, once per
        /// fired binding in ascending Order.
        /// </summary>
        public event EventHandler<CommandEventArg<ActionType>> ActionFromKeyboardReceived;
        /// <summary>
        /// Raised from CheckInput for fired internal bindings, only after all
        /// ActionFromKeyboardReceived events of the same call.
        /// </summary>
        public event EventHandler<CommandEventArg<InternalActionType>> InternalActionFromKeyboardReceived;

        /// <summary>
        /// Passes straight through to the acquisition profile; the constructor sets it to true once
        /// initial bindings are loaded.
        /// </summary>
        public bool AquisitionEnabled
        {
            get
            {
                return _acquisitionProfile.AquisitionEnabled;
            }
            set
            {
                _acquisitionProfile.AquisitionEnabled = value;
            }
        }

        /// <summary>
        /// Holds at most one binding per ActionType, so binding again overwrites, and it is cleared
        /// at the start of every reload from state.
        /// </summary>
        private readonly Dictionary<ActionType, CommandKeyBinding<ActionType>> _keyBindings = new Dictionary<ActionType, CommandKeyBinding<ActionType>>();
        /// <summary>
        /// Maps a state path to its default shortcut text and the bind method that turns shortcut
        /// text into bindings.
        /// </summary>
        private readonly IDictionary<string, Tuple<string, Action<string>>> _defaultKeyBindings;
        /// <summary>
        /// Never cleared on reload, so the static bindings added at construction persist; only the
        /// guest calibration entry is replaced when settings change.
        /// </summary>
        private readonly List<CommandKeyBinding<InternalActionType>> _internalKeyBindings = new List<CommandKeyBinding<InternalActionType>>();
        /// <summary>
        /// Guards both binding collections between reloads from state notifications and CheckInput.
        /// </summary>
        private readonly object _lock = new object();

        private readonly IStateManager _unifiedStateManager;
        private readonly InputAcquisitionProfile _acquisitionProfile;
        /// <summary>
        /// Kept in fields so the subscriptions made in the constructor live as long as the handler.
        /// </summary>
        private StateChangedNotifier _stateChangedNotifier;
        private StateChangedNotifier _modifierStateChangedNotifier;

        [ImportingConstructor]
        public KeyboardInputHandler([Import] IStateManager unifiedStateManager, [Import] InputAcquisitionProfile acquisitionProfile)
        {
            // Built in the constructor rather than as a field initializer because its entries
            // refer to instance methods, which field initializers cannot reach.
            _defaultKeyBindings = new Dictionary<string, Tuple<string, Action<string>>>()
            {
                {"keybindings.Zoom", Tuple.Create<string, Action<string>>("Application",BindZoomKey)},
                {"keybindings.Activate",Tuple.Create<string, Action<string>>("Application",BindActivateKey)},
                {"keybindings.PanStep",Tuple.Create<string, Action<string>>("RightControl",BindPanStepKey)},
                {"keybindings.Pan",Tuple.Create<string, Action<string>>("RightControl",BindPanKey)},
                {"keybindings.PanLock",Tuple.Create<string, Action<string>>("ScrollLock",BindPanLockKey)},
                {"keybindings.GuestCalibration",Tuple.Create<string, Action<string>>("CTRL+SHIFT+SC_68", BindGuestCalibrationKey)}
            };

            _unifiedStateManager = unifiedStateManager;
            _acquisitionProfile = acquisitionProfile;

            _acquisitionProfile.HotkeysEnabled = false; // Other modules may have changed this, and for states to be readable and online, we turn off hotkeys.

            // Static bindings go first; the reload then uses no defaults, so a state entry that is
            // missing or empty leaves that action unbound instead of falling back to its default
            // shortcut.
            this.LoadStaticKeyBindings();
            this.LoadKeyBindingsFromState(
                useDefaults: false,
                storeDefaults: false
                );

            // Watches the whole "keybindings" subtree, so a change to any single shortcut rebuilds
            // every configurable binding.
            _stateChangedNotifier = new StateChangedNotifier
                (
                _unifiedStateManager,
                new List<PropertyPath>
                    {
                        "keybindings",
                    }
                );

            _stateChangedNotifier.ObservedStateChanged += (sender, args) =>
            {
                this.LoadKeyBindingsFromState(
                    useDefaults: false,
                    storeDefaults: false
                    );
            };

            // Acquisition is switched on only after the initial bindings have registered their
            // keys with the profile.
            AquisitionEnabled = true;
            AcquireModifierKeys();
            // A separate notifier re-reads only the modifier flag when
            // "keybindings.acquireModifiers" changes.
            _modifierStateChangedNotifier = new StateChangedNotifier
                (
                _unifiedStateManager,
                new List<PropertyPath>
                    {
                        "keybindings.acquireModifiers",
                    }
                );

            _modifierStateChangedNotifier.ObservedStateChanged += (sender, args) => { AcquireModifierKeys(); };
        }

        /// <summary>
        /// Copies the state flag into the profile, using the type's default when the state has no
        /// value.
        /// </summary>
        private void AcquireModifierKeys()
        {
            _acquisitionProfile.AcquireModifiers = _unifiedStateManager.GetStateValueOrDefault<bool>("keybindings.acquireModifiers");
        }

        /// <summary>
        /// Rebuilds the configurable bindings. It clears the profile and _keyBindings, reads each
        /// default entry's state value, skips it or substitutes the default when it is unset, and
        /// then calls the bind methods. When Activate and Pan share the same shortcut, a combined
        /// one-button scheme is used instead of the separate bindings.
        /// </summary>
        private void LoadKeyBindingsFromState(
            bool useDefaults,
            bool storeDefaults)
        {
            lock (_lock)
            {
                try
                {
                    // The first variable receives the Activate shortcut and the second the Pan
                    // shortcut; they are compared after the loop.
                    string otherBindingKey = String.Empty, otherBindingValue = String.Empty;
                    _acquisitionProfile.Clear();
                    _keyBindings.Clear();
                    // Keyed by the default entry so each resolved shortcut stays paired with its
                    // bind method.
                    Dictionary<KeyValuePair<string, Tuple<string, Action<string>>>, string> customkeyBindings = new Dictionary<KeyValuePair<string, Tuple<string, Action<string>>>, string>();
                    foreach (KeyValuePair<string, Tuple<string, Action<string>>> k in _defaultKeyBindings)
                    {
                        string value;
                        // Blocks on the state query while _lock is held.
                        var bag = _unifiedStateManager.GetState(k.Key).Result;
                        // A missing bag, a missing value or an empty value all count as unset.
                        if (bag == null || !bag.TryGetValue(out value, k.Key) || value.IsEmpty())
                        {
                            if (!useDefaults)
                            {
                                // If not found and not using defaults, ignore this keybinding
                                continue;
                            }
                            else
                            {
                                // If not found but defaults should be used, get the default value
                                value = _defaultKeyBinding(k);
                                if (storeDefaults)
                                {
                                    // Store the default value in state manager
                                    _unifiedStateManager.SetStateValue(k.Key, value);
                                }
                            }
                        }

                        if (k.Key == "keybindings.Activate")
                        {
                            otherBindingKey = value;
                        }

                        if (k.Key == "keybindings.Pan")
                        {
                            otherBindingValue = value;
                        }

                        customkeyBindings.Add(k, value);
                    }

                    // Example: Activate "Application" and Pan "Application" take the one-button
                    // path; Activate "Application" and Pan "RightControl" bind each action
                    // separately. Two empty values never match because of the null-or-empty check.
                    if (!String.IsNullOrEmpty(otherBindingKey) && otherBindingKey == otherBindingValue)
                    {
                        foreach (var customValueBinding in customkeyBindings)
                        {
                            // Activate, Pan and PanStep are not bound from their own settings
                            // here; BindOneButton installs the combined activate and pan bindings
                            // instead.
                            if ((customValueBinding.Key.Key == "keybindings.Activate") || (customValueBinding.Key.Key == "keybindings.Pan")  ||
                                (customValueBinding.Key.Key == "keybindings.PanStep"))
                            {
                                continue;
                            }

                            _bindKey(customValueBinding.Key, customValueBinding.Value);
                        }
                        // Runs after the loop so its StartPanUsingKey and StopPanUsingKey entries
                        // are the ones kept.
                        BindOneButton(otherBindingKey);
                    }
                    else
                    {
                        foreach (var customValueBinding in customkeyBindings)
                        {
                            _bindKey(customValueBinding.Key, customValueBinding.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including one from a bind method, stops the reload at that
                    // point; bindings made before it stay, and later ones are absent because the
                    // collections were already cleared.
                    this.LogWarning("Could not load keybinding state: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The first delegate returns an entry's default shortcut text; the second calls the
        /// entry's bind method with the given shortcut.
        /// </summary>
        private readonly Func<KeyValuePair<string, Tuple<string,  Action<string>>>, string> _defaultKeyBinding = (t => t.Value.Item1);
        private readonly Action<KeyValuePair<string, Tuple<string, Action<string>>>, string> _bindKey = ((t, s) => t.Value.Item2(s));
        
        /// <summary>
        /// Binds ZoomIn to a rising edge repeated twice and ZoomOut to a falling edge repeated
        /// twice with WinLeft added. Only ZoomIn is created with consume set to true.
        /// </summary>
        private void BindZoomKey(String zoomShortcut)
        {
            // An empty string means unbound, so no trigger or acquired key is created.
            if (zoomShortcut == String.Empty)
                return;

            var shortcutData = new ShortcutData(zoomShortcut);
            var zoomInTrigger = shortcutData.CreateTrigger(ButtonState.RisingEdge);
            zoomInTrigger.RequiredRepeatCount = 2;

            _keyBindings[ActionType.ZoomIn] = CreateBinding(ActionType.ZoomIn, zoomInTrigger, true);
            _acquisitionProfile.AcquireKeyFrom(zoomInTrigger);

            var zoomOutTrigger = shortcutData.CreateTrigger(ButtonState.FallingEdge);
            zoomOutTrigger.RequiredRepeatCount = 2;
            // The |= keeps whatever modifiers the shortcut text specified and adds WinLeft to
            // them.
            zoomOutTrigger.TriggerKeyModifiers |= ModifierKeys.WinLeft;

            _keyBindings[ActionType.ZoomOut] = CreateBinding(ActionType.ZoomOut, zoomOutTrigger, false);
            _acquisitionProfile.AcquireKeyFrom(zoomOutTrigger);
        }

        /// <summary>
        /// Binds PanLockIn to a single rising edge of the shortcut.
        /// </summary>
        private void BindPanLockKey(String panLockShortcut)
        {
            if (panLockShortcut == String.Empty)
                return;

            var shortcutData = new ShortcutData(panLockShortcut);
            var panLockInTrigger = shortcutData.CreateTrigger(ButtonState.RisingEdge);


            _keyBindings[ActionType.PanLockIn] = CreateBinding(ActionType.PanLockIn, panLockInTrigger, false);
            _acquisitionProfile.AcquireKeyFrom(panLockInTrigger);
        }


        /// <summary>
        /// Binds PanStep to a rising edge limited by a maximum held time that is read from state on
        /// every reload.
        /// </summary>
        private void BindPanStepKey(String panStepShortcut)
        {
            if (panStepShortcut == String.Empty)
                return;

            var shortcutData = new ShortcutData(panStepShortcut);
            var panStepTrigger = shortcutData.CreateTrigger(ButtonState.RisingEdge);

            // Set how quickly the key needs to be held down for panning trigger to be ignored, so we support quick presses only.
            panStepTrigger.MaxHeldTime = TimeSpan.FromMilliseconds(_unifiedStateManager.GetStateValue<double>("global.panning.constants.PanStepTriggerMaxHoldTime"));

            _keyBindings[ActionType.PanStep] = CreateBinding(ActionType.PanStep, panStepTrigger, false);
            _acquisitionProfile.AcquireKeyFrom(panStepTrigger);
        }



        /// <summary>
        /// Binds StartPanUsingKey to the falling edge and StopPanUsingKey to the rising edge of the
        /// same shortcut. Only one trigger is registered with the profile because both triggers
        /// watch the same key.
        /// </summary>
        private void BindPanKey(String panShortcut)
        {
            if (panShortcut == String.Empty)
                return;

            var shortcutData = new ShortcutData(panShortcut);

            var panPressTrigger = shortcutData.CreateTrigger(ButtonState.FallingEdge);
            _keyBindings[ActionType.StartPanUsingKey] = CreateBinding(ActionType.StartPanUsingKey,panPressTrigger, false);

            var panReleaseTrigger = shortcutData.CreateTrigger(ButtonState.RisingEdge);
            panReleaseTrigger.TriggerKeyModifiers = ModifierKeys.All; // We need Ctrl key combinations to disable panning, to enable shortcuts. 
            _keyBindings[ActionType.StopPanUsingKey] = CreateBinding(ActionType.StopPanUsingKey, panReleaseTrigger, false);

            _acquisitionProfile.AcquireKeyFrom(panPressTrigger);
        }

        /// <summary>
        /// Builds three bindings from one shortcut. Activate and ActivateRepeat use separate
        /// rising-edge triggers with identical settings, and Click uses the falling edge. Every
        /// trigger accepts all modifiers.
        /// </summary>
        private void BindActivateKey(String activateShortcut)
        {
            if (activateShortcut == String.Empty)
                return;

            var shortcutData = new ShortcutData(activateShortcut);

            var activatePressTrigger = shortcutData.CreateTrigger(ButtonState.RisingEdge);
            activatePressTrigger.TriggerKeyModifiers = ModifierKeys.All;

            _keyBindings[ActionType.Activate] = CreateBinding(ActionType.Activate, activatePressTrigger);

            var activateReleaseTrigger = shortcutData.CreateTrigger(ButtonState.FallingEdge);
            activateReleaseTrigger.TriggerKeyModifiers = ModifierKeys.All;
            _keyBindings[ActionType.Click] = CreateBinding(ActionType.Click, activateReleaseTrigger);

            var activateRepeatTrigger = shortcutData.CreateTrigger(ButtonState.RisingEdge);
            activateRepeatTrigger.TriggerKeyModifiers = ModifierKeys.All;
            _keyBindings[ActionType.ActivateRepeat] = CreateBinding(ActionType.ActivateRepeat, activateRepeatTrigger);

            _acquisitionProfile.AcquireKeyFrom(activatePressTrigger);
        }

        /// <summary>
        /// The internal list survives reloads, so an existing guest calibration binding is removed
        /// first; otherwise every reload would add a duplicate.
        /// </summary>
        private void BindGuestCalibrationKey(String guestCalibrationShortcut)
        {
            if (guestCalibrationShortcut == String.Empty)
                return;

            var shortcutData = new ShortcutData(guestCalibrationShortcut);

            var guestCalibrationTrigger = shortcutData.CreateTrigger(ButtonState.FallingEdge);

            // This is the only place that adds this action, so at most one matching entry can
            // exist.
            var bindingToReplace = _internalKeyBindings.Find(x => x.InteractionMode == InternalActionType.GuestCalibration);
            if (bindingToReplace != null)
            {
                _internalKeyBindings.Remove(bindingToReplace);
            }

            _internalKeyBindings.Add(CreateBinding(InternalActionType.GuestCalibration, guestCalibrationTrigger));
            _acquisitionProfile.AcquireKeyFrom(guestCalibrationTrigger);
        }

        /// <summary>
        /// Replaces separate activate and pan bindings with a scheme on one key. A falling edge
        /// gives Click, and a rising edge within 300 ms gives Activate. A falling edge after
        /// holding for 300 ms gives ActivateRepeat and StartPanUsingKey, and that held press
        /// followed by any key gives StopPanUsingKey.
        /// </summary>
        private void BindOneButton(string oneButtonShortcut)
        {
            if (oneButtonShortcut == String.Empty)
                return; 

            // These entries are removed before the combined bindings are added, so no binding from
            // an earlier step survives alongside them.
            if (_keyBindings.ContainsKey(ActionType.PanStep))
            {
                _keyBindings.Remove(ActionType.PanStep); 
            }

            if (_keyBindings.ContainsKey(ActionType.Click))
            {
                _keyBindings.Remove(ActionType.Click);
            }

            if (_keyBindings.ContainsKey(ActionType.ActivateRepeat))
            {
                _keyBindings.Remove(ActionType.ActivateRepeat);
            }

            if (_keyBindings.ContainsKey(ActionType.Activate))
            {
                _keyBindings.Remove(ActionType.Activate);
            }


            var ShortcutData = new ShortcutData(oneButtonShortcut);

            var activateReleaseTrigger = ShortcutData.CreateTrigger(ButtonState.FallingEdge);
            activateReleaseTrigger.TriggerKeyModifiers = ModifierKeys.All;

            var activatePressTrigger = ShortcutData.CreateTrigger(ButtonState.RisingEdge);
            activatePressTrigger.MaxHeldTime = TimeSpan.FromMilliseconds(300);
            activatePressTrigger.TriggerKeyModifiers = ModifierKeys.All;

            var activateFastRepeatTrigger = ShortcutData.CreateTrigger(ButtonState.FallingEdge);
            activateFastRepeatTrigger.RequiredPressAndHoldTime = TimeSpan.FromMilliseconds(300);
            activateFastRepeatTrigger.TriggerKeyModifiers = ModifierKeys.All;


            // Fires once the held-press trigger has fired and any key event follows it; this ends
            // key panning.
            var pressAndHoldThenRepeatTrigger = new SequenceTrigger(new List<InputTriggerBase>()
                { activateFastRepeatTrigger,
                  new AnyKeyTrigger()
                });

            _keyBindings[ActionType.Click] = CreateBinding(ActionType.Click, activateReleaseTrigger);

            // ActivateRepeat and StartPanUsingKey share this trigger object. CheckInput therefore
            // updates it once and emits both bindings from the same group.
            _keyBindings[ActionType.ActivateRepeat] = CreateBinding(ActionType.ActivateRepeat, activateFastRepeatTrigger);

            _keyBindings[ActionType.Activate] = CreateBinding(ActionType.Activate, activatePressTrigger);

            _keyBindings[ActionType.StartPanUsingKey] = CreateBinding(ActionType.StartPanUsingKey, activateFastRepeatTrigger);
            // Order 1 sorts StartPanUsingKey after same-group bindings with a lower Order, so
            // ActivateRepeat is raised before panning starts.
            _keyBindings[ActionType.StartPanUsingKey].Order = 1;

            _keyBindings[ActionType.StopPanUsingKey] = CreateBinding(ActionType.StopPanUsingKey, pressAndHoldThenRepeatTrigger);

            // All these triggers watch the same key, so registering one of them with the profile
            // is enough.
            _acquisitionProfile.AcquireKeyFrom(activateReleaseTrigger);
        }

        /// <summary>
        /// Wraps a single trigger in a binding; consume defaults to false.
        /// </summary>
        private CommandKeyBinding<T> CreateBinding<T>(T type, InputTriggerBase trigger, bool consume = false)
        {
            return new CommandKeyBinding<T>(
                type,
                new List<InputTriggerBase>
                {
                    trigger
                },
                consume);
        }

        /// <summary>
        /// Builds a binding from one virtual key and edge. Consume defaults to true here, but every
        /// call in LoadStaticKeyBindings passes false.
        /// </summary>
        private CommandKeyBinding<T> CreateBinding<T>(T type, VirtualKey activationKey, ButtonState keyState, ModifierKeys modifiers = ModifierKeys.None, bool consume = true)
        {
            return new CommandKeyBinding<T>(
                type,
                new List<VirtualKeyTrigger>
                {
                    new VirtualKeyTrigger(new CompositeVirtualKey(activationKey), keyState) { TriggerKeyModifiers = modifiers }
                },
                consume
                );
        }

        /// <summary>
        /// Called only from the constructor, so these internal bindings are fixed for the handler's
        /// lifetime and survive reloads. The debug flags are read once, default to false, and later
        /// changes to them have no effect. These keys are not registered with the acquisition
        /// profile.
        /// </summary>
        private void LoadStaticKeyBindings()
        {
            _internalKeyBindings.Add(this.CreateBinding(
                type: InternalActionType.StartUserCalibration,
                activationKey: VirtualKey.F12,
                keyState: ButtonState.FallingEdge,
                modifiers: ModifierKeys.ControlLeft | ModifierKeys.ControlRight | ModifierKeys.ShiftLeft,
                consume: false));

            _internalKeyBindings.Add(this.CreateBinding(
               type: InternalActionType.ResetCalibration,
               activationKey: VirtualKey.F12,
               keyState: ButtonState.FallingEdge,
               modifiers: ModifierKeys.AltLeft,
               consume: false));

            _internalKeyBindings.Add(this.CreateBinding(
               type: InternalActionType.SoftResetCalibration,
               activationKey: VirtualKey.F11,
               keyState: ButtonState.FallingEdge,
               modifiers: ModifierKeys.WinLeft | ModifierKeys.WinRight,
               consume: false));

            _internalKeyBindings.Add(this.CreateBinding(
               type: InternalActionType.ToggleScreenShift,
               activationKey: VirtualKey.F8,
               keyState: ButtonState.FallingEdge,
               modifiers: ModifierKeys.WinLeft | ModifierKeys.WinRight,
               consume: false));

            // The recording and replay shortcuts exist only when "debug.recordAndReplay" is true
            // at construction.
            if (_unifiedStateManager.GetStateValueOrFallback<bool>("debug.recordAndReplay", false))
            {
                _internalKeyBindings.Add(this.CreateBinding(
                    type: InternalActionType.SaveRecording,
                    activationKey: VirtualKey.ArrowUp,
                    keyState: ButtonState.FallingEdge,
                    modifiers: ModifierKeys.ControlLeft | ModifierKeys.ControlRight | ModifierKeys.ShiftLeft,
                    consume: false));

                _internalKeyBindings.Add(this.CreateBinding(
                    type: InternalActionType.SaveReplay,
                    activationKey: VirtualKey.ArrowDown,
                    keyState: ButtonState.FallingEdge,
                    modifiers: ModifierKeys.ControlLeft | ModifierKeys.ControlRight | ModifierKeys.ShiftLeft,
                    consume: false));

                _internalKeyBindings.Add(this.CreateBinding(
                    type: InternalActionType.AdvanceRecording,
                    activationKey: VirtualKey.ArrowUp,
                    keyState: ButtonState.FallingEdge,
                    modifiers: ModifierKeys.ControlLeft | ModifierKeys.ControlRight,
                    consume: false));

                _internalKeyBindings.Add(this.CreateBinding(
                    type: InternalActionType.RegressRecording,
                    activationKey: VirtualKey.ArrowDown,
                    keyState: ButtonState.FallingEdge,
                    modifiers: ModifierKeys.ControlLeft | ModifierKeys.ControlRight,
                    consume: false));

                _internalKeyBindings.Add(this.CreateBinding(
                    type: InternalActionType.StartStopRecording,
                    activationKey: VirtualKey.ArrowRight,
                    keyState: ButtonState.FallingEdge,
                    modifiers: ModifierKeys.ControlLeft | ModifierKeys.ControlRight,
                    consume: false));

                _internalKeyBindings.Add(this.CreateBinding(
                    type: InternalActionType.StartStopPlayback,
                    activationKey: VirtualKey.ArrowLeft,
                    keyState: ButtonState.FallingEdge,
                    modifiers: ModifierKeys.ControlLeft | ModifierKeys.ControlRight,
                    consume: false));

                _internalKeyBindings.Add(this.CreateBinding(
                    type: InternalActionType.SavePos,
                    activationKey: VirtualKey.Home,
                    keyState: ButtonState.FallingEdge,
                    modifiers: ModifierKeys.ControlLeft | ModifierKeys.ControlRight,
                    consume: false));
            }

            // The debug shortcut exists only when "debug.debugKey" is true at construction.
            if (_unifiedStateManager.GetStateValueOrFallback<bool>("debug.debugKey", false))
            {
                _internalKeyBindings.Add(this.CreateBinding(
                    type: InternalActionType.Debug,
                    activationKey: VirtualKey.PageUp,
                    keyState: ButtonState.FallingEdge,
                    modifiers: ModifierKeys.ControlLeft |
                               ModifierKeys.ControlRight |
                               ModifierKeys.ShiftLeft,
                    consume: false));
            }
        }

        /// <summary>
        /// Pairs every binding with each of its triggers and groups the pairs by trigger, so a
        /// trigger shared by several bindings is updated once per call. It keeps groups whose
        /// Update returned true and raises one event per binding in ascending Order. Events are
        /// raised inside the lock, so a reload requested from a handler on another thread waits
        /// until this call finishes.
        /// </summary>
        public void CheckInput(object sender, InputHistoryEventArgs e)
        {
            lock (_lock)
            {
                // Example: in one-button mode, holding the key past 300 ms makes the shared
                // trigger fire once, yielding ActivateRepeat and then StartPanUsingKey because of
                // its Order 1.
                foreach (var interactionMode in _keyBindings.Values
                    .SelectMany(keyBinding => keyBinding.KeyTriggers, (keyBinding, trigger) => new { keyBinding, trigger })
                    .GroupBy(j => j.trigger)
                    .Where(keyBindingGroup => keyBindingGroup.Key.Update(e.History))
                    .SelectMany(keyBindingGroup => keyBindingGroup.Select(j => j.keyBinding))
                    .OrderBy(keyBinding => keyBinding.Order)
                    .Select(keyBinding => keyBinding.InteractionMode))
                {
                    this.LogDebug(string.Format("KeyBoardCommandReceived: {0}", interactionMode));
                    ActionFromKeyboardReceived.Raise(this, new CommandEventArg<ActionType>(interactionMode));
                }
                // The same pipeline runs over the internal bindings, using the same history after
                // the public events have been raised.
                foreach (var interactionMode in _internalKeyBindings
                    .SelectMany(keyBinding => keyBinding.KeyTriggers, (keyBinding, trigger) => new { keyBinding, trigger })
                    .GroupBy(j => j.trigger)
                    .Where(keyBindingGroup => keyBindingGroup.Key.Update(e.History))
                    .SelectMany(keyBindingGroup => keyBindingGroup.Select(j => j.keyBinding))
                    .OrderBy(keyBinding => keyBinding.Order)
                    .Select(keyBinding => keyBinding.InteractionMode))
                {
                    this.LogDebug(string.Format("Internal KeyBoardCommandReceived: {0}", interactionMode));
                    this.InternalActionFromKeyboardReceived.Raise(this, new CommandEventArg<InternalActionType>(interactionMode));
                }
            }
        }
    }
}
