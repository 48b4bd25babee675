/*
 * Decodes a model behavior event into a pan or step callback: it first reads the event type, then
 * the matching parameter block, and then calls the callback given for that type.
 */
using System;

namespace Tobii.Interaction
{
    public class PannableEventHelper
    {
        private readonly Action<string, double, double> _panCallback;
        private readonly Action<string, double, double, double> _stepCallback;

        /// <summary>
        /// Both callbacks are optional, and a null one means events of that kind are read and then
        /// dropped.
        /// </summary>
        public PannableEventHelper(Action<string, double, double> panCallback = null,
                                   Action<string, double, double, double> stepCallback = null)
        {
            _panCallback = panCallback;
            _stepCallback = stepCallback;
        }

        public void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            Framework.PannableEventType panEventType;

            // If the event type cannot be read, no callback is called.
            if (!behavior.TryGetPannableEventType(out panEventType))
            {
                return;
            }

            Client.PannablePanEventParams panEventParams;
            Client.PannableStepEventParams stepEventParams;

            // Any other event type matches no case and produces no callback.
            switch (panEventType)
            {
                case Framework.PannableEventType.Pan:
                    // A pan whose parameters cannot be read is ignored rather than reported with
                    // default velocities.
                    if (!behavior.TryGetPannablePanEventParams(out panEventParams))
                    {
                        return;
                    }
                    if (_panCallback != null)
                    {
                        _panCallback(interactorId, panEventParams.PanVelocityX, panEventParams.PanVelocityY);
                    }
                    break;
                case Framework.PannableEventType.Step:
                    if (!behavior.TryGetPannableStepEventParams(out stepEventParams))
                    {
                        return;
                    }
                    if (_stepCallback != null)
                    {
                        _stepCallback(interactorId, stepEventParams.PanStepX, stepEventParams.PanStepY,
                                      stepEventParams.PanStepDuration);
                    }
                    break;
            }
        }
    }
}
