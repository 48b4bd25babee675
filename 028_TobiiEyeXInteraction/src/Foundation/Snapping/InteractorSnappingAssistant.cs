/*
 * Picks the cursor target for a given position by snapping it to the currently focused interactor.
 * If the focus state is stale, or the position is at least MaxSnappingDistance from the
 * interactor's center, the position comes back unchanged. Within range, the position is passed to
 * a clamper built from the interactor's bounds and an inner margin. If the clamper adjusts the
 * point, that point is returned; otherwise the target is the interactor's center.
 */
using Tobii.EyeX.Interaction.Core.Snapping;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Foundation.Snapping
{
    /// <summary>
    ///   Assists in the snapping of the cursor to interactors
    /// </summary>
    public class InteractorSnappingAssistant : ISnappingAssistant
    {
        private readonly FocusedInteractorStateObserver _focusedInteractorStateObserver;
        private readonly ISnappingConfigurationProvider _configuration;

        /// <summary>
        ///   Initializes a new instance of the <see cref="InteractorSnappingAssistant"/> class.
        /// </summary>
        /// <param name="focusedInteractorStateObserver"> The focused interactor. </param>
        public InteractorSnappingAssistant(FocusedInteractorStateObserver focusedInteractorStateObserver, ISnappingConfigurationProvider configuration)
        {
            _focusedInteractorStateObserver = focusedInteractorStateObserver;
            _configuration = configuration;
        }

        /// <summary>
        /// Gets the target position using "magnetic" snapping
        /// </summary>
        public Vector2 GetTargetPosition(Vector2 fallback)
        {
            // Uses the configured inner margin.
            return GetTargetPositionImpl(fallback, _configuration.SnappingInnerBaseMargin);
        }

        /// <summary>
        /// Same as the other overload, with the caller's margin in place of the configured one.
        /// </summary>
        public Vector2 GetTargetPosition(Vector2 fallback, double overrideInnerBaseMargin)
        {
            return GetTargetPositionImpl(fallback, overrideInnerBaseMargin);
        }

        private Vector2 GetTargetPositionImpl(Vector2 fallback, double innerBaseMargin)
        {
            Rectangle focusedInteractorBounds = _focusedInteractorStateObserver.GetHighlightBounds();
            // The bounds are read before the staleness check. A stale focus returns the fallback
            // without recording anything.
            if(_focusedInteractorStateObserver.IsOld())
            {
                return fallback;
            }
            EventRecorder.Record("interactors.focused", (System.Windows.Rect)focusedInteractorBounds);

            #region Magnetic snapping for stationary and all movement types, and early adoption mouse emu mode

            double maxInteractorSnappingDistance = _configuration.MaxSnappingDistance;
            // Distance is measured to the interactor's center, not its edge, and must be strictly
            // less than the maximum.
            double distanceToFocusedInteractor = Vector2.Distance(fallback, focusedInteractorBounds.Center);

            if (distanceToFocusedInteractor < maxInteractorSnappingDistance)
            {
                #region Calculate adjustment

                var adjustedInnerBaseMarginWidth = innerBaseMargin;
                var adjustedInnerBaseMarginHeight = innerBaseMargin;

                var maxHalfWidth = focusedInteractorBounds.Width / 2d;
                var maxHalfHeight = focusedInteractorBounds.Height / 2d;

                // Each margin is capped at half the matching side. For 40 by 20 bounds and a
                // margin of 15, the width margin stays 15 and the height margin becomes 10.
                if (adjustedInnerBaseMarginWidth > maxHalfWidth)
                    adjustedInnerBaseMarginWidth = maxHalfWidth;
                if (adjustedInnerBaseMarginHeight > maxHalfHeight)
                    adjustedInnerBaseMarginHeight = maxHalfHeight;

                // The margins are passed negated. TryClamp may move fallback in place, so the
                // original is copied first for the logged adjustment.
                var clamper = new SingleBoundsClamper(focusedInteractorBounds, -adjustedInnerBaseMarginWidth, -adjustedInnerBaseMarginHeight);
                Vector2 fallback2=fallback;
                if (clamper.TryClamp(ref fallback))
                {
                    this.LogDebug(
                        $"Interactor snapping - GetTargetPosition - clamped inside interactor, adjusted {fallback - fallback2} (margins: {adjustedInnerBaseMarginWidth} x {adjustedInnerBaseMarginHeight})");

                    return fallback;
                }

                Vector2 distance = focusedInteractorBounds.Center - fallback;
                this.LogDebug($"Interactor snapping - GetTargetPosition - center of interactor, adjusted {distance}");

                // Reached when the clamper leaves the point unchanged.
                return focusedInteractorBounds.Center;
                #endregion
            }

            this.LogDebug("Interactor snapping - GetTargetPosition - outside snapping range, use gaze pos");
            this.LogDebug($"                                          dist: {distanceToFocusedInteractor:0.0} max: {maxInteractorSnappingDistance:0.0}");

            #endregion

            return fallback;
        }
    }
}
