/*
 * Invisible rectangular interactor that turns the engine's gaze-aware events into enter and leave
 * callbacks. The constructor chooses the gaze-aware mode from delayTimeMs and routes GazeAware
 * events to OnGazeAwareEvent, which reads the HasGaze flag from the behavior data.
 */
namespace Tobii.EyeX.Interaction.Core.Interactors
{
    using System;

    using Tobii.EyeX.Common.PropertyBag;
    using Tobii.EyeX.Framework;
    using Tobii.EyeX.Foundation;
    using Tobii.Tech.NETCommon.Mathematics;

    public class GazeAwareInteractor : InvisibleInteractor
    {
        private readonly Action _onGazeEnterCallback;
        private readonly Action _onGazeLeaveCallback;

        /// <summary>
        /// Example: delayTimeMs 300 yields GazeAwareMode.Delayed with 300; 0 or any negative value
        /// yields Normal with 0.
        /// </summary>
        public GazeAwareInteractor(IntPtr rootWindowHandle, string parentId, Rectangle bounds, Action onGazeEnterCallback, Action onGazeLeaveCallback, int delayTimeMs = 0)
            : base(rootWindowHandle, parentId, bounds, 0)
        {
            _onGazeEnterCallback = onGazeEnterCallback;
            _onGazeLeaveCallback = onGazeLeaveCallback;

            // Create behavior.
            ActualBehaviors.Add((delayTimeMs > 0) ? GazeAwareBehavior.Create(GazeAwareMode.Delayed, delayTimeMs) : GazeAwareBehavior.Create(GazeAwareMode.Normal, 0d));

            // Create event handler behavior.
            SetEventBehaviorHandler(BehaviorType.GazeAware, OnGazeAwareEvent);
        }

        private void OnGazeAwareEvent(IBehavior behavior)
        {
            var data = behavior.Data;

            // True calls the enter callback, false the leave callback; a null callback for that
            // side is skipped.
            var hasGaze = data.GetValue<bool>("HasGaze");
            if (hasGaze)
            {
                if (_onGazeEnterCallback != null)
                {
                    _onGazeEnterCallback();
                }
            }
            else
            {
                if (_onGazeLeaveCallback != null)
                {
                    _onGazeLeaveCallback();
                }
            }
        }
    }
}
