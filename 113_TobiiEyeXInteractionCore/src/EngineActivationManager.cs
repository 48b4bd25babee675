/*
 * Tracks two activation signals, one from the EyeX engine and one from the local input engine.
 * State notifications on the interaction-mode path raise ActivationKeyStateChange with true when
 * the mode moves from Other to Activation, and with false on the reverse move, by comparing
 * against the mode seen previously. Keyboard tokens from the input engine's history set
 * ActivateMode: a shift key release gives Activate, any other shift key state gives LeftClick, and
 * a change raises ActivateModeChanged. ActivationGazePoint reads the gaze manager's suggested
 * fixation point on every access.
 */
using System;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;
using Tobii.EyeX.Client;
using Tobii.EyeX.Client.Foundation.States;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core.Gaze;

namespace Tobii.EyeX.Interaction.Core
{
    public class EngineActivationManager : EngineEventStateObserver, IEngineActivationManager
    {
        /// <summary>
        /// State path registered in the constructor; it is the only path OnStateNotification acts
        /// on.
        /// </summary>
        private const string InteractionMode = "status.interaction.interactionModes";

        private readonly IGazeManager _gazeManager;

        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check.
        /// </summary>
        public event EventHandler<IsActivationKeyDownEventArgs> ActivationKeyStateChange = (param0, param1) => { };

        /// <summary>
        /// Mode from the previous notification, so that ActivationKeyStateChange fires only on
        /// transitions and not on repeated identical modes.
        /// </summary>
        private InteractionModes _previousMode;

        public EngineActivationManager(IContext context, IInputEngine inputEngine, IGazeManager gazeManager)
            : base(context)
        {
            _gazeManager = gazeManager;
            RegisterForStates(new[] { InteractionMode });
            inputEngine.InputHistoryUpdated += OnInputHistoryUpdated;
        }

        private ActivateMode _activateMode;

        public event EventHandler<ActivateModeChangedEventArgs> ActivateModeChanged = (param0, param1) => { };

        public ActivateMode ActivateMode
        {
            get
            {
                return _activateMode;
            }
            set
            {
                // ActivateModeChanged is raised only on an actual change, so repeated tokens with
                // the same state do not fire it again.
                if (_activateMode != value)
                {
                    _activateMode = value;
                    ActivateModeChanged(this, new ActivateModeChangedEventArgs(_activateMode));
                }
            }
        }

        public System.Windows.Point ActivationGazePoint
        {
            get
            {
                return (System.Windows.Point)_gazeManager.GetSuggestedFixationPoint();
            }
        }

        /// <summary>
        /// As a side effect, a shift key is stored in PressedRightClickButtonKey before true is
        /// returned; any other key leaves the stored key unchanged.
        /// </summary>
        public static bool IsRightKeyClickButton(VirtualKey key)
        {
            if (Keyboard.KeyboardModifiers.IsShiftKey(key))
            {
                PressedRightClickButtonKey = key;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Static, so the value is shared by all instances and holds the last shift key seen by
        /// IsRightKeyClickButton.
        /// </summary>
        public static VirtualKey PressedRightClickButtonKey { get; private set; }

        protected override void OnStateNotification(StateBag notification)
        {
            if (notification.StatePath != InteractionMode)
            {
                return;
            }

            InteractionModes interactionMode;
            notification.TryGetStateValue(out interactionMode, InteractionMode);

            // Example: the mode sequence Other, Activation, Activation, Other raises true once and
            // then false once; any other pair of modes raises nothing.
            if (interactionMode == InteractionModes.Activation && _previousMode == InteractionModes.Other)
            {
                ActivationKeyStateChange(this, new IsActivationKeyDownEventArgs(true));
            }
            else if (interactionMode == InteractionModes.Other && _previousMode == InteractionModes.Activation)
            {
                ActivationKeyStateChange(this, new IsActivationKeyDownEventArgs(false));
            }

            _previousMode = interactionMode;
        }

        private void OnInputHistoryUpdated(object sender, InputHistoryEventArgs e)
        {
            // Only keyboard tokens are relevant; the newest token of any other kind is ignored.
            if (!(e.History.NewestInputToken is KeyboardInputToken keyboardInputToken))
            {
                return;
            }

            if (IsRightKeyClickButton(((ButtonInputToken)keyboardInputToken).Button))
            {
                // Released maps to Activate, so holding shift selects LeftClick and letting go of
                // it restores Activate.
                ActivateMode = ((ButtonInputToken)keyboardInputToken).State == ButtonState.Released ? ActivateMode.Activate : ActivateMode.LeftClick;
            }
        }
    }

    public class RightClickToggleEventArgs : EventArgs
    {
        public RightClickToggleEventArgs(ButtonState buttonState)
        {
            ButtonState = buttonState;
        }

        public ButtonState ButtonState { get; private set; }
    }

    public class ActivateModeChangedEventArgs : EventArgs
    {
        public ActivateModeChangedEventArgs(ActivateMode activateMode)
        {
            ActivateMode = activateMode;
        }

        public ActivateMode ActivateMode { get; private set; }
    }
}
