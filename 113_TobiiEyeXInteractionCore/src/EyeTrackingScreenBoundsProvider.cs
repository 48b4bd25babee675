/*
 * Tracks the screen rectangle used for eye tracking and announces each time it is set. The
 * constructor seeds it from the primary monitor's bounds and then registers for the
 * "eyeTracking.screenBounds" engine state, so later notifications overwrite it. Every assignment
 * goes through the private setter, which logs the value, stores it and raises
 * TrackedScreenBoundsChanged. The seed is raised during construction, before any outside handler
 * can have attached.
 */
namespace Tobii.EyeX.Interaction.Core
{
    using System;
    using System.Windows;
    using System.Windows.Forms;

    using Client;
    using Client.Foundation.States;

    using Common;
    using Common.Extensions;
    using Tobii.Tech.NETCommon.Mathematics;

    using Extensions;

    public class EyeTrackingScreenBoundsProvider : EngineStateObserver, IEyeTrackingScreenBoundsProvider
    {
        /// <summary>
        /// Starts with an empty handler so the setter can raise it without a null check.
        /// </summary>
        public event EventHandler<ScreenBoundsChangedEventArgs> TrackedScreenBoundsChanged = (a, e) => { };

        private Rect _screenBounds = new Rect();

        public EyeTrackingScreenBoundsProvider(IContext context) : base(context)
        {
            var bounds = Screen.PrimaryScreen.Bounds;
            ScreenBounds = new Tobii.Tech.NETCommon.Mathematics.Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height).ToOldRectangle();

            RegisterForStates("eyeTracking.screenBounds");
        }

        public Rectangle ScreenBounds
        {
            get
            {
                return _screenBounds;
            }

            // Raises the event on every assignment, even when the new rectangle equals the current
            // one.
            private set
            {
                this.LogInfo($"EyeTrackingScreenBoundsProvider: TrackedScreenBounds set to {value}");
                _screenBounds = value;
                TrackedScreenBoundsChanged(this, new ScreenBoundsChangedEventArgs(_screenBounds));
            }
        }

        protected override void OnStateNotification(StateBag notification)
        {
            // Notifications for any other state path are ignored.
            if (notification.StatePath == "eyeTracking.screenBounds")
            {
                ScreenBounds = notification.GetStateValueOrDefault<Tobii.Tech.NETCommon.Mathematics.Rectangle>("eyeTracking.screenBounds").ToOldRectangle();
            }
        }
    }
}
