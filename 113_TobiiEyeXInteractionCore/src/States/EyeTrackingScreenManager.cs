using System;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Threading;

namespace Tobii.EyeX.Interaction.Core.States
{
    /// <summary>
    /// Knows what how the current displays are configured, logical screens and logical displays
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("TrackedScreen: {Current[TrackedScreenIndex].DeviceBounds}")]
    public sealed class EyeTrackingScreenManager : ScreenManagerBase<TrackedScreenAndDisplayConfigurationEventArgs>, IEyeTrackingScreenProvider
    {
        /// <summary>
        /// Subscribed in the constructor and unsubscribed in Dispose, so the provider's event never
        /// keeps a disposed manager alive.
        /// </summary>
        readonly IEyeTrackingScreenBoundsProvider _eyeTrackingScreenBoundsProvider;

        /// <summary>
        /// Index of the screen we have Tobii hardware connected to
        /// </summary>
        readonly AtomicLong _trackedScreenIndex = new AtomicLong(-1L);

        /// <summary>
        /// Raised every time screen configuration changes or tracked screen changes.
        /// </summary>
        public event EventHandler<ScreenAndDisplayConfigurationEventArgs> DisplaySettingsChanged;

        /// <summary>
        /// Creates a new instance of <see cref="EyeTrackingScreenManager"/>.
        /// </summary>
        /// <param name="eyeTrackingScreenBoundsProvider">Provider for tracked screen bounds</param>
        public EyeTrackingScreenManager(IEyeTrackingScreenBoundsProvider eyeTrackingScreenBoundsProvider)
            : this(eyeTrackingScreenBoundsProvider, new ScreenEnumeratorService())
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="EyeTrackingScreenManager"/>.
        /// </summary>
        /// <param name="eyeTrackingScreenBoundsProvider">Provider for tracked screen bounds</param>
        /// <param name="screenEnumerator">Screen enumerator</param>
        public EyeTrackingScreenManager(IEyeTrackingScreenBoundsProvider eyeTrackingScreenBoundsProvider, IScreenEnumerator screenEnumerator)
            : base(screenEnumerator)
        {
            _eyeTrackingScreenBoundsProvider = eyeTrackingScreenBoundsProvider;
            // Subscribing before the first index lookup means a bounds change during construction
            // still leads to an Invalidate.
            eyeTrackingScreenBoundsProvider.TrackedScreenBoundsChanged += TrackedScreenBoundsChanged;

            Rectangle trackedScreenBounds = eyeTrackingScreenBoundsProvider.ScreenBounds;
            // The initial lookup uses the top-left corner, while later updates in CreateEvent use
            // the center; the two can give different screens when bounds straddle displays.
            int screenIndex = Current.TryGetScreenIndexFromPoint(trackedScreenBounds.TopLeft);
            _trackedScreenIndex.Set(screenIndex);

            this.LogDebug("EyeTrackingScreenManager: Init screen bounds to " + trackedScreenBounds);
            // Initialize runs last, once the bounds provider and the starting index are both set.
            Initialize();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Unsubscribe before base disposal so a late bounds change cannot call Invalidate on a
            // disposed base.
            _eyeTrackingScreenBoundsProvider.TrackedScreenBoundsChanged -= TrackedScreenBoundsChanged;
            base.Dispose();
        }

        /// <summary>
        /// Gets the index of the screen that is assigned to the connected eye tracker.
        /// </summary>
        public int TrackedScreenIndex => (int)_trackedScreenIndex.Get();

        /// <inheritdoc />
        protected override TrackedScreenAndDisplayConfigurationEventArgs CreateEvent(
            IScreenAndDisplayConfiguration previous,
            IScreenAndDisplayConfiguration current)
        {
            Rectangle trackedScreenBounds = _eyeTrackingScreenBoundsProvider.ScreenBounds;

            // Empty bounds mean no tracker screen is known, so the index is -1 instead of a lookup
            // at a meaningless center.
            int trackedScreenIndex = trackedScreenBounds.IsEmpty
                ? -1
                : current.TryGetScreenIndexFromPoint(trackedScreenBounds.Center);

            // A negative index is logged but still sent on in the event args, so handlers must
            // allow -1.
            if (trackedScreenIndex < 0)
            {
                this.LogError("Failed to get tracking screen");
            }

            return new TrackedScreenAndDisplayConfigurationEventArgs(previous, current, trackedScreenIndex);
        }

        /// <inheritdoc />
        protected override void OnDisplaySettingsChanged(TrackedScreenAndDisplayConfigurationEventArgs eventArgs)
        {
            // The base handler runs before the index is stored, so code it calls still reads the
            // previous TrackedScreenIndex.
            base.OnDisplaySettingsChanged(eventArgs);

            _trackedScreenIndex.Set(eventArgs.TrackedScreenIndex);
        }

        void TrackedScreenBoundsChanged(object sender, ScreenBoundsChangedEventArgs args)
        {
            // The converted bounds are only logged; CreateEvent reads fresh bounds from the
            // provider after Invalidate.
            Rectangle trackedScreenBounds = args.ScreenBounds.ToMathematicsRectangle();

            this.LogDebug($"EyeTrackingScreenManager: Update screen bounds to {trackedScreenBounds}");
            Invalidate();
        }

        /// <inheritdoc />
        protected override void FireEvent(TrackedScreenAndDisplayConfigurationEventArgs eventArgs)
        {
            // Both events get the same args; DisplaySettingsChanged exposes them through the base
            // args type.
            DisplaySettingsChanged?.Invoke(this, eventArgs);
            TrackedDisplaySettingsChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Raised when the Tracked display setting changes.
        /// </summary>
        public event EventHandler<TrackedScreenAndDisplayConfigurationEventArgs> TrackedDisplaySettingsChanged;
    }
}
