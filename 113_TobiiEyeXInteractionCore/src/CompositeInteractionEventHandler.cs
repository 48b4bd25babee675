/*
 * Fans out interaction events to registered zoom and pan handlers. HandleEvent and HandleEventSink
 * both go through HandleEventCore, which scans the event's behaviors and dispatches on the first
 * Pan or Zoom behavior it meets. A real interactor selects each handler's regular method, while
 * the sink path passes only an id and a null interactor, which selects the Sink methods. Zoom
 * behavior data is first decoded into a direction and a focus point. Handlers sit in two lists and
 * are called in the order they were added.
 */
using System.Collections.Generic;
using System.Windows;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Interaction.Core
{
    public class CompositeInteractionEventHandler : IInteractionEventHandler
    {
        private readonly List<IZoomInteractionEventHandler> _zoomInteractionEventHandlers;
        private readonly List<IPanInteractionEventHandler> _panInteractionEventHandlers;

        public CompositeInteractionEventHandler()
        {
            _zoomInteractionEventHandlers = new List<IZoomInteractionEventHandler>();
            _panInteractionEventHandlers = new List<IPanInteractionEventHandler>();
        }

        public void AddZoomInteractionEventHandler(IZoomInteractionEventHandler zoomInteractionEventHandler)
        {
            _zoomInteractionEventHandlers.Add(zoomInteractionEventHandler);
        }

        public void AddPanInteractionEventHandler(IPanInteractionEventHandler panInteractionEventHandler)
        {
            _panInteractionEventHandlers.Add(panInteractionEventHandler);
        }

        public bool HandleEvent(IInteractor interactor, IInteractionEvent interactionEvent)
        {
            return HandleEventCore(interactor.Id, interactor, interactionEvent);
        }

        public bool HandleEventSink(string interactorId, IInteractionEvent interactionEvent)
        {
            return HandleEventCore(interactorId, null, interactionEvent);
        }

        /// <summary>
        /// Returns true as soon as the first Pan or Zoom behavior has been forwarded, even when no
        /// handlers are registered. Later behaviors in the same event are not examined, so an event
        /// carrying both Pan and Zoom reaches only the kind listed first. Returns false when
        /// neither kind appears, including when Behaviors is empty.
        /// </summary>
        private bool HandleEventCore(string interactorId, IInteractor interactor, IInteractionEvent interactionEvent)
        {
            foreach (var behavior in interactionEvent.Behaviors)
            {
                switch (behavior.BehaviorType)
                {
                    case BehaviorType.Pan:
                        ForwardPanEvent(interactorId, interactor, behavior);
                        return true;

                    case BehaviorType.Zoom:
                        ForwardZoomEvent(interactorId, interactor, behavior);
                        return true;
                }
            }
            return false;
        }

        private void ForwardZoomEvent(string interactorId, IInteractor interactor, IBehavior behavior)
        {
            var data = behavior.Data;
            var zoomDirectionText = data.GetValueOrDefault<string>("ZoomDirection");
            var zoomFocusX = data.GetValueOrDefault<double>("ZoomGazePointX");
            var zoomFocusY = data.GetValueOrDefault<double>("ZoomGazePointY");
            // Any direction text other than exactly "ZoomOut", including a missing value, is
            // treated as zooming in towards the screen.
            var zoomDirection = zoomDirectionText == "ZoomOut" ? ZoomDirection.OutTowardsUser : ZoomDirection.InTowardsScreen;
            var zoomFocusPoint = new Point(zoomFocusX, zoomFocusY);

            foreach (var zoomInteractionEventHandler in _zoomInteractionEventHandlers)
            {
                // The null check is what separates HandleEvent calls from HandleEventSink calls,
                // because the sink path passes a null interactor and only an id.
                if (interactor != null)
                {
                    zoomInteractionEventHandler.HandleZoomEvent(interactor, zoomFocusPoint, zoomDirection);
                }
                else
                {
                    zoomInteractionEventHandler.HandleZoomEventSink(interactorId, zoomFocusPoint, zoomDirection);
                }
            }
        }

        private void ForwardPanEvent(string interactorId, IInteractor interactor, IBehavior behavior)
        {
            // Pan data is not decoded here; each handler receives the raw behavior and must read
            // its data itself.
            foreach (var panInteractionEventHandler in _panInteractionEventHandlers)
            {
                if (interactor != null)
                {
                    panInteractionEventHandler.HandlePanEvent(interactor, behavior);
                }
                else
                {
                    panInteractionEventHandler.HandlePanEventSink(interactorId, behavior);
                }
            }
        }
    }
}
