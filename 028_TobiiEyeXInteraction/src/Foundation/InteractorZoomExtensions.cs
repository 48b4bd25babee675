/*
 * Defines a zoom behavior that an interactor can carry, and lets callers register zoom-in and
 * zoom-out handlers by direction name. HandleEvent reads a gaze point and a direction string from
 * the incoming behavior data. It then calls every handler registered for that direction, passing
 * the interactor id along. Registration and dispatch lock the same per-direction list, so handlers
 * can be added from other threads while events arrive. GetChecksum combines the two fixed
 * properties and caches the result.
 */
using System;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation
{
    public static class InteractorZoomExtensions
    {
        /// <summary>
        /// Passes the configuration action to GetOrAdd on the interactor. The generic parameter
        /// keeps the caller's concrete interactor type, so further extension calls can be chained
        /// on the result.
        /// </summary>
        public static TInteractor WithZoomable_Internal<TInteractor>(this TInteractor interactor, Action<ZoomBehavior> action) where TInteractor : IMutableBehaviorsInteractor
        {
            return interactor.GetOrAdd(action);
        }

        public static void WhenZoomIn(this ZoomBehavior behavior, Action<string, Vector2> action)
        {
            behavior.AddHandler("ZoomIn", action);
        }

        public static void WhenZoomOut(this ZoomBehavior behavior, Action<string, Vector2> action)
        {
            behavior.AddHandler("ZoomOut", action);
        }

        public class ZoomBehavior : Tobii.Interaction.IBehavior, IChecksummable
        {
            /// <summary>
            /// This value is cast from an integer rather than taken from a named BehaviorType
            /// member. It is assigned in the constructor and feeds the checksum.
            /// </summary>
            private const BehaviorType ZoomBehaviorType = (BehaviorType)10000001;

            private readonly IList<Action<string, Vector2>> _zoomInHandlers;
            private readonly IList<Action<string, Vector2>> _zoomOutHandlers;
            private bool _hasCachedChecksum;
            private int _cachedChecksum;

            public ZoomBehavior()
            {
                _zoomInHandlers = new List<Action<string, Vector2>>();
                _zoomOutHandlers = new List<Action<string, Vector2>>();

                BehaviorType = ZoomBehaviorType;
                IsEnabled = true;
            }

            public void PopulateSnapshotBehavior(Tobii.Interaction.Model.IBehavior targetBehavior)
            {
            }

            public BehaviorType BehaviorType { get; private set; }
            public bool IsEnabled { get; private set; }

            public void HandleEvent(string interactorId, Tobii.Interaction.Model.IBehavior behavior)
            {
                var data = behavior.Data;
                var gazePoint = new Vector2(data.GetPropertyValue<double>("ZoomGazePointX"), data.GetPropertyValue<double>("ZoomGazePointY"));
                var zoomDirection = data.GetPropertyValue<string>("ZoomDirection");

                // Any other direction value, including null, matches neither branch, so the event
                // is dropped without error.
                if (zoomDirection == "ZoomIn")
                {
                    // Handlers run while the lock is held, so a handler must not add a handler for
                    // the same direction. The lock is re-entrant on the same thread, so the add
                    // would go through and change the list during enumeration.
                    lock (_zoomInHandlers)
                    {
                        foreach (var zoomInHandler in _zoomInHandlers)
                        {
                            zoomInHandler(interactorId, gazePoint);
                        }
                    }
                }
                else if (zoomDirection == "ZoomOut")
                {
                    lock (_zoomOutHandlers)
                    {
                        foreach (var zoomOutHandler in _zoomOutHandlers)
                        {
                            zoomOutHandler(interactorId, gazePoint);
                        }
                    }
                }
            }

            /// <summary>
            /// Direction strings other than the two names are ignored. Adding the same delegate
            /// twice makes it run twice per event.
            /// </summary>
            public void AddHandler(string direction, Action<string, Vector2> handler)
            {
                if (direction == "ZoomIn")
                {
                    lock (_zoomInHandlers)
                    {
                        _zoomInHandlers.Add(handler);
                    }
                }
                else if (direction == "ZoomOut")
                {
                    lock (_zoomOutHandlers)
                    {
                        _zoomOutHandlers.Add(handler);
                    }
                }
            }

            /// <summary>
            /// BehaviorType and IsEnabled are set only in the constructor, so a checksum computed
            /// once stays valid for the object's lifetime.
            /// </summary>
            public int GetChecksum()
            {
                if (_hasCachedChecksum)
                {
                    return _cachedChecksum;
                }

                _cachedChecksum = 391 + BehaviorType.GetHashCode();
                _cachedChecksum = _cachedChecksum * 23 + IsEnabled.GetHashCode();

                _hasCachedChecksum = true;

                return _cachedChecksum;
            }
        }
    }
}
