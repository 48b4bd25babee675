/*
 * Turns a gaze-aware behavior event into a simple callback. HandleEvent pulls the gaze-aware
 * parameters out of the event behavior and reports the interactor id together with whether gaze is
 * present.
 */
using System;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;

namespace Tobii.Interaction.FrameworkSupport
{
    public class GazeAwareEventHelper
    {
        private readonly Action<string, bool> _gazeChangedCallback;

        public GazeAwareEventHelper(Action<string, bool> gazeChangedCallback = null)
        {
            _gazeChangedCallback = gazeChangedCallback;
        }

        public void HandleEvent(string interactorId, Tobii.Interaction.Model.IBehavior behavior)
        {
            GazeAwareEventParams gazeAwareEventParams;
            // Behaviors that carry no gaze-aware parameters end the call here, so other event
            // types can pass through this handler.
            if (!behavior.TryGetGazeAwareEventParams(out gazeAwareEventParams))
            {
                return;
            }

            if (_gazeChangedCallback != null)
            {
                // HasGaze is numeric, so any nonzero value means gaze is present: 1 maps to true
                // and 0 to false.
                _gazeChangedCallback(interactorId, gazeAwareEventParams.HasGaze != 0);
            }
        }
    }
}
