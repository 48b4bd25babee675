/*
 * Turns two input sources into interaction events. The base observer feeds engine state at the
 * interaction-modes path into ExtractValue. That method compares each mode with the one seen
 * before it and raises panning and activation key down or up events. Separately, keyboard input
 * history drives ActivateMode: a pushed shift key selects Secondary, and any other state of it
 * selects Primary. Consumers also read the current gaze position in screen pixels.
 */
using System;
using System.Windows;
using Tobii.EyeX.Interaction.Foundation.Gaze;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Foundation
{
    public class EngineActivationManager : EngineStateObserver<InteractionModes>, IEngineActivationManager
    {
        /// <summary>
        /// These events start with no-op handlers, so raising them needs no null check even when
        /// nobody subscribes.
        /// </summary>
        public event EventHandler<IsActivationKeyDownEventArgs> ActivationKeyStateChange = (a, b) => { };
        public event EventHandler<IsPanningKeyDownEventArgs> PanningKeyStateChange = (a, b) => { };
        public event EventHandler<ActivateModeChangedEventArgs> ActivateModeChanged = (a, b) => { };

        private readonly IGazeManager _gazeManager;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;

        private const string InteractionMode = "status.interaction.interactionModes";

        /// <summary>
        /// This starts at the enum's default value and changes only when a state at the
        /// interaction-modes path arrives. Key events are raised on transitions relative to this
        /// value.
        /// </summary>
        private InteractionModes _previousMode;

        private ActivateMode _activateMode;

        public EngineActivationManager(
            IContext context, 
            IInputEngine inputEngine,
            IGazeManager gazeManager,
            IEyeTrackingScreenProvider eyeTrackingScreenProvider) : base(context, InteractionMode)
        {
            _gazeManager = gazeManager;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;

            inputEngine.InputHistoryUpdated += OnInputHistoryUpdated;
        }

        public ActivateMode ActivateMode
        {
            get { return _activateMode; }
            set
            {
                // Setting the same value again raises nothing. Repeated shift pushes therefore
                // produce one change event.
                if (_activateMode != value)
                {
                    _activateMode = value;
                    ActivateModeChanged(this, new ActivateModeChangedEventArgs(_activateMode));
                }
            }
        }
        public Point ActivationGazePoint
        {
            get
            {
                // This is recomputed on each read from the latest lightly filtered gaze sample,
                // scaled to the tracked screen's device bounds.
                var lastLightlyFilteredScreenSpace = _gazeManager.LastLightlyFiltered.ToScreenSpace( _eyeTrackingScreenProvider.TrackedScreen().DeviceBounds);
                return new Point(lastLightlyFilteredScreenSpace.X, lastLightlyFilteredScreenSpace.Y);
            }
        }

        /// <summary>
        /// Only keys that KeyboardModifiers.IsShiftKey accepts qualify. A match also records the
        /// key in a static property shared by every instance.
        /// </summary>
        public static bool IsRightKeyClickButton(VirtualKey key)
        {
            if (Tobii.Tech.NETCommon.Input.Keyboard.KeyboardModifiers.IsShiftKey(key))
            {
                PressedRightClickButtonKey = key;
                return true;
            }
            return false;
        }

        public static VirtualKey PressedRightClickButtonKey { get; private set; }

        protected override EngineStateValue<InteractionModes> ExtractValue(StateBag stateBag)
        {
            // States for other paths return Invalid and leave _previousMode untouched, so they
            // raise no events.
            if (stateBag.StatePath != InteractionMode)
            {
                return EngineStateValue<InteractionModes>.Invalid;
            }

            var interactionMode = stateBag.GetStateValueOrDefault<InteractionModes>(InteractionMode);

            // Entering panning mode means panning key down; leaving it for any mode means up.
            if(interactionMode == InteractionModes.PanningMode && _previousMode != InteractionModes.PanningMode)
            {
                PanningKeyStateChange(this, new IsPanningKeyDownEventArgs(true));
            }
            else if (interactionMode != InteractionModes.PanningMode && _previousMode == InteractionModes.PanningMode)
            {
                PanningKeyStateChange(this, new IsPanningKeyDownEventArgs(false));
            }

            // Activation goes down on entering activation mode from any mode, but up only on a direct
            // step from activation mode to none; other exits from activation mode raise no release.
            if (interactionMode == InteractionModes.ActivationMode && _previousMode != InteractionModes.ActivationMode)
            {
                ActivationKeyStateChange(this, new IsActivationKeyDownEventArgs(true));
            }
            else if (interactionMode == InteractionModes.None && _previousMode == InteractionModes.ActivationMode)
            {
                ActivationKeyStateChange(this, new IsActivationKeyDownEventArgs(false));
            }

            // The events above fire synchronously, before this update. Trace: None, then
            // ActivationMode, then PanningMode raises activation down, then panning down. A later
            // None raises only panning up.
            _previousMode = interactionMode;

            return new EngineStateValue<InteractionModes>(interactionMode);
        }

        private void OnInputHistoryUpdated(object sender, InputHistoryEventArgs e)
        {
            // Only the newest token is examined; any non-keyboard token ends the handler.
            var keyBoardInputToken = e.History.NewestInputToken as KeyboardInputToken;
            if (keyBoardInputToken == null) return;
            if (IsRightKeyClickButton(keyBoardInputToken.Button))
            {
                // Pushed selects Secondary and any other button state selects Primary.
                ActivateMode = keyBoardInputToken.State == ButtonState.Pushed ? ActivateMode.Secondary : ActivateMode.Primary;
            }
        }
    }

    public class RightClickToggleEventArgs : EventArgs
    {
        public ButtonState ButtonState { get; private set; }

        public RightClickToggleEventArgs(ButtonState buttonState)
        {
            ButtonState = buttonState;
        }
    }

    public class ActivateModeChangedEventArgs : EventArgs
    {
        public ActivateModeChangedEventArgs(ActivateMode activateMode)
        {
            ActivateMode = activateMode;
        }

        public ActivateMode ActivateMode { get; private set; }
    }

    public class IsPanningKeyDownEventArgs : EventArgs
    {
        public bool IsKeyDown { get; private set; }

        public IsPanningKeyDownEventArgs(bool isKeyDown)
        {
            IsKeyDown = isKeyDown;
        }
    }

    public class IsActivationKeyDownEventArgs : EventArgs
    {
        public bool IsKeyDown { get; private set; }

        public IsActivationKeyDownEventArgs(bool isKeyDown)
        {
            IsKeyDown = isKeyDown;
        }
    }
}
