/*
 * Toggles the interactors visualizer window when Ctrl plus a chosen key is pressed. Between OnRun
 * and OnHalt, it subscribes to the input engine's history updates. Each updated history goes to a
 * virtual-key trigger, and the window toggles each time the trigger reports a match.
 */
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Views;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction
{
    public class ToggleInteractorsVisualizerBehavior : RunnableBase
    {
        private readonly InteractorsVisualizerWindow _interactorVisualizer;
        private readonly IInputEngine _inputEngine;
        private readonly VirtualKeyTrigger _trigger;

        public ToggleInteractorsVisualizerBehavior(InteractorsVisualizerWindow interactorVisualizer, VirtualKey toggleKey, IInputEngine inputEngine)
        {
            _interactorVisualizer = interactorVisualizer;
            _inputEngine = inputEngine;
            // The single toggle key is wrapped in a one-element composite key, and Ctrl must be
            // held for the trigger to fire.
            _trigger = new VirtualKeyTrigger(new CompositeVirtualKey(new List<VirtualKey> { toggleKey}))
            {
                TriggerKeyModifiers = ModifierKeys.Ctrl
            };
        }

        protected override void OnRun()
        {
            _inputEngine.InputHistoryUpdated += OnInputHistoryUpdated;
        }

        protected override void OnHalt()
        {
            // Unsubscribing stops further toggles and drops the engine's reference to this
            // handler.
            _inputEngine.InputHistoryUpdated -= OnInputHistoryUpdated;
        }

        private void OnInputHistoryUpdated(object sender, InputHistoryEventArgs e)
        {
            if (_trigger.Update(e.History))
            {
                _interactorVisualizer.Toggle();
            }
        }
    }
}
